/*
 * Stand-in for the OpenScripts2 mod library, which no registry serves: only UniversalCopy.CopyComponent.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace OpenScripts2
{
    public static class UniversalCopy
    {
        /// <summary>
        /// Copies every field declared in T and its bases down to MonoBehaviour from source into target.
        /// </summary>
        public static void CopyComponent<T>(T target, T source) where T : MonoBehaviour
        {
            for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(target, f.GetValue(source));
                }
            }
        }
    }
}
