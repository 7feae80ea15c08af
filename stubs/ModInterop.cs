// Replacement for MonoMod.ModInterop: an export type offers its static methods under its name; an import type's
// static delegate fields are filled from the exports of the same name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MonoMod.ModInterop;

[AttributeUsage(AttributeTargets.Class)]
public class ModExportNameAttribute : Attribute
{
    public string Name;

    public ModExportNameAttribute(string name)
    {
        Name = name;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class ModImportNameAttribute : Attribute
{
    public string Name;

    public ModImportNameAttribute(string name)
    {
        Name = name;
    }
}

public static class ModInteropManager
{
    private static readonly Dictionary<string, MethodInfo> exports = new();

    public static void ModInterop(this Type type)
    {
        if (type.GetCustomAttribute<ModExportNameAttribute>() is ModExportNameAttribute export)
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                exports[export.Name + "." + method.Name] = method;
        if (type.GetCustomAttribute<ModImportNameAttribute>() is ModImportNameAttribute import)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                if (exports.TryGetValue(import.Name + "." + field.Name, out MethodInfo method))
                    field.SetValue(null, method.CreateDelegate(field.FieldType));
    }
}
