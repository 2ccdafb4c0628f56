/*
 * Swap, plus reflection helpers that find a class in the executing assembly by name and invoke one
 * of its public static methods.
 */
using UnityEngine;
using System.Reflection;

public static class Utility
{
	
    public static void Swap<T>(ref T a, ref T b)
    {
        var temp = a;
        a = b;
        b = temp;
    }

    /// <summary>
    /// className must be the full type name, including any namespace. The result is cast with 'as',
    /// so a return of another type yields null without a warning, and so does an empty className. A
    /// null parameters array invokes the method with no arguments. A method name with several
    /// public static overloads makes GetMethod throw.
    /// </summary>
    public static T CallCreateMethod<T>(string className, string methodName = "Create", 
        object[] parameters = null) where T : class
    {
        if (!string.IsNullOrEmpty(className))
        {
            var type = Assembly.GetExecutingAssembly().GetType(className);

            if (type != null)
            {
                const BindingFlags searchMode = BindingFlags.Public | BindingFlags.Static;

                var method = type.GetMethod(methodName, searchMode);

                if (method != null)
                {
                    return method.Invoke(null, parameters) as T;
                }
                else
                {
                    Debug.LogWarning("Create error: No public static method " + methodName +
                            " found in " + className);
                }
            }
            else
            {
                Debug.LogWarning("Create error: No class " + className + " found");
            }
        }

        return null;
    }

    /// <summary>
    /// Same lookup as CallCreateMethod, but the method is called with no arguments and its return
    /// value is discarded.
    /// </summary>
    public static void CallInitMethod(string className, string methodName = "Init")
    {
        if (!string.IsNullOrEmpty(className))
        {
            var type = Assembly.GetExecutingAssembly().GetType(className);

            if (type != null)
            {
                const BindingFlags searchMode = BindingFlags.Public | BindingFlags.Static;

                var method = type.GetMethod(methodName, searchMode);

                if (method != null)
                {
                    method.Invoke(null, null);
                }
                else
                {
                    Debug.LogWarning("Init error: No public static method " + methodName +
                            " found in " + className);
                }
            }
            else
            {
                Debug.LogWarning("Init error: No class " + className + " found");
            }
        }
    }

}
