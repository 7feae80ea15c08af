// Replacement for MonoMod.Utils.DynData: gets and sets a target's fields by name through reflection, private ones too.
using System.Reflection;

namespace MonoMod.Utils;

public class DynData<T> where T : class
{
    private readonly T target;

    public DynData(T target)
    {
        this.target = target;
    }

    private static FieldInfo Field(string name) => typeof(T).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

    public object Get(string name) => Field(name).GetValue(target);

    public void Set(string name, object value) => Field(name).SetValue(target, value);
}
