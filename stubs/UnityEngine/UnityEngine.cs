// A plain stand-in for the Unity engine, which no registry serves: only the members this project,
// its example and its tests call. The engine's frame loop is played by whoever calls SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
  public class MonoBehaviour
  {
  }

  public class GameObject
  {
    private readonly List<MonoBehaviour> _components = new List<MonoBehaviour>();

    public T AddComponent<T>() where T : MonoBehaviour, new()
    {
      var component = new T();
      _components.Add(component);
      return component;
    }

    public T GetComponent<T>() where T : MonoBehaviour
    {
      foreach (var component in _components)
      {
        if (component is T)
          return (T)component;
      }

      return null;
    }

    /// <summary>
    /// Calls the parameterless method of that name, public or private, on each component that has it.
    /// </summary>
    public void SendMessage(string methodName)
    {
      foreach (var component in _components.ToArray())
      {
        var method = component.GetType().GetMethod(methodName,
          BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

        if (method != null)
          method.Invoke(component, null);
      }
    }
  }
}
