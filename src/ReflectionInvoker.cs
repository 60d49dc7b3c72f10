using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Reaches the non-public types and members of one referenced assembly whose namespace is its
/// name (used for the folder picker inside System.Windows.Forms).
/// </summary>
public sealed class ReflectionInvoker
{
  private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

  private readonly Assembly assembly;
  private readonly string ns;

  public ReflectionInvoker(string assemblyName)
  {
    ns = assemblyName;
    foreach (AssemblyName reference in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
    {
      if (reference.Name == assemblyName)
      {
        assembly = Assembly.Load(reference);
        break;
      }
    }
  }

  /// <summary>
  /// "Outer.Inner" and "Outer+Inner" name a nested type under the namespace; a bare name that is
  /// no top-level type is looked up among the nested types too (e.g. "FOS").
  /// </summary>
  public Type FindType(string typeName)
  {
    Type type = assembly.GetType(ns + "." + typeName.Replace('.', '+'));
    if (type == null)
    {
      type = assembly.GetTypes().FirstOrDefault(t => t.IsNested && t.Name == typeName);
    }
    return type;
  }

  public object CreateInstance(string typeName, object[] parameters)
  {
    return Activator.CreateInstance(FindType(typeName), AnyInstance, null, parameters, null);
  }

  /// <summary>
  /// Looks the method up on the object's own type and then on its base types, so private
  /// methods of a base class are found too.
  /// </summary>
  public object InvokeMethodByName(object target, string methodName, object[] parameters)
  {
    for (Type type = target.GetType(); type != null; type = type.BaseType)
    {
      MethodInfo method = type.GetMethod(methodName, AnyInstance | BindingFlags.DeclaredOnly);
      if (method != null)
      {
        return method.Invoke(target, parameters);
      }
    }
    throw new MissingMethodException(target.GetType().FullName, methodName);
  }

  /// <summary>
  /// Out and ref arguments are written back into parameters.
  /// </summary>
  public object InvokeOnType(Type type, object target, string methodName, object[] parameters)
  {
    return type.GetMethod(methodName, AnyInstance).Invoke(target, parameters);
  }

  public object GetStaticFieldValue(string typeName, string fieldName)
  {
    return FindType(typeName).GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
  }
}
