/*
 * Sits on a dialog screen and turns the chosen option (DialogOption calls OnChooseOption) into a
 * call of the method named by SetCallBackInfo on its target, private methods included. The method
 * gets what its parameter list asks for: nothing, the option, or the option and the extra value.
 * An extra object[] is spread over the parameters after the option (a params object[] parameter
 * takes the rest), and a single object[] wrapped in another is unwrapped first. The dialog then
 * closes, unless the callback has opened it again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UIFrameWork;

public class DialogRoot : MonoBehaviour
{
    private string _callback = string.Empty;
    private MonoBehaviour _target = null;
    private object[] _extra = new object[0];
    /// <summary>
    /// Counts the callback settings, so that a dialog reopened by its own callback stays open.
    /// </summary>
    private int _setCount = 0;

    public void Reset()
    {
        _callback = string.Empty;
        _target = null;
        _extra = new object[0];
        _setCount++;
    }

    public void SetCallBackInfo(string callback, MonoBehaviour target)
    {
        Reset();
        _callback = callback;
        _target = target;
    }

    public void SetCallBackInfo(string callback, MonoBehaviour target, object param)
    {
        SetCallBackInfo(callback, target);
        object[] extra = param as object[];
        while (extra != null && extra.Length == 1 && extra[0] is object[])
        {
            extra = (object[])extra[0];
        }
        _extra = extra != null ? extra : new object[] { param };
    }

    public void OnChooseOption(DialogOption.OptionType type)
    {
        string callback = _callback;
        MonoBehaviour target = _target;
        object[] extra = _extra;
        Reset();
        int setCount = _setCount;

        if (target != null && !string.IsNullOrEmpty(callback))
        {
            Call(target, callback, type, extra);
        }

        if (setCount != _setCount)
        {
            return;
        }
        UIController ui = GetComponent<UIController>();
        if (ui != null)
        {
            ui.CloseTween();
        }
    }

    void Call(MonoBehaviour target, string callback, DialogOption.OptionType type, object[] extra)
    {
        MethodInfo method = FindMethod(target.GetType(), callback);
        if (method == null)
        {
            Debug.LogError("DialogRoot: " + target.GetType().Name + " has no method " + callback);
            return;
        }

        ParameterInfo[] infos = method.GetParameters();
        object[] args = new object[infos.Length];
        int next = 0;
        for (int i = 0; i < infos.Length; i++)
        {
            Type pt = infos[i].ParameterType;
            if (i == 0 && pt == typeof(DialogOption.OptionType))
            {
                args[i] = type;
            }
            else if (pt == typeof(object[]))
            {
                int count = Math.Max(0, extra.Length - next);
                object[] rest = new object[count];
                Array.Copy(extra, next, rest, 0, count);
                args[i] = rest;
                next = extra.Length;
            }
            else if (next < extra.Length)
            {
                args[i] = Convert(extra[next++], pt);
            }
            else
            {
                args[i] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
            }
        }

        try
        {
            method.Invoke(target, args);
        }
        catch (TargetInvocationException ex)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        }
    }

    static object Convert(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value))
        {
            return value;
        }
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
        {
            return System.Convert.ChangeType(value, type);
        }
        if (type.IsEnum)
        {
            return Enum.ToObject(type, value);
        }
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }

    static MethodInfo FindMethod(Type type, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = type; t != null; t = t.BaseType)
        {
            foreach (MethodInfo mi in t.GetMethods(flags))
            {
                if (mi.Name == name)
                {
                    return mi;
                }
            }
        }
        return null;
    }
}
