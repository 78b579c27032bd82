using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace PelviLor
{
  /// <summary>
  /// Lets BinaryFormatter build only the types that a graph of the expected type is made of: the
  /// type itself, its generic arguments, array elements and serialized field types, and theirs in
  /// turn. Any other type named in the stream is refused before an object of it is built.
  /// </summary>
  public class ExpectedTypesBinder : SerializationBinder
  {
    private HashSet<Type> allowed = new HashSet<Type>();

    public ExpectedTypesBinder(Type expected)
    {
      Allow(expected);
    }

    private void Allow(Type type)
    {
      if (!allowed.Add(type))
        return;

      if (type.HasElementType)
        Allow(type.GetElementType());
      foreach (Type argument in type.GetGenericArguments())
        Allow(argument);
      for (Type t = type; t != null; t = t.BaseType)
      {
        foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          if (!field.IsNotSerialized)
            Allow(field.FieldType);
        }
      }
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
      // Returning null would let the formatter load the type itself, so a type not allowed throws.
      Type type = Type.GetType(typeName + ", " + assemblyName, false);
      if (type == null || !allowed.Contains(type))
        throw new SerializationException("The serialized data holds an unexpected type: " + typeName);
      return type;
    }
  }
}
