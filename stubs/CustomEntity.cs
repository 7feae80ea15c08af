// Stand-in for Everest's CustomEntity attribute: the map ids an entity type is placed under.
using System;

namespace Celeste.Mod.Entities;

[AttributeUsage(AttributeTargets.Class)]
public class CustomEntityAttribute : Attribute
{
    public string[] IDs;

    public CustomEntityAttribute(params string[] ids)
    {
        IDs = ids;
    }
}
