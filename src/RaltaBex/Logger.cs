/*
 * Writes debug console lines prefixed with the app tag and the caller's type name.
 */
using System;
using System.Diagnostics;

namespace RaltaBex
{
    public static class Logger
    {
        /// <summary>
        /// With Conditional("DEBUG"), calls and their argument evaluation are removed from builds
        /// without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Print(object obj, string msg)
        {
            // A null caller prints NULL in place of a type name.
            var typeName = obj == null ? "NULL" : obj.GetType().Name;
            System.Console.WriteLine("[RaltaBex] [" + typeName + "] " + msg);
        }
        [Conditional("DEBUG")]
        public static void Print(object obj, Exception msg)
        {
        }

        /// <summary>
        /// This overload has no Conditional attribute, so calls to it stay in every build.
        /// </summary>
        public static void Print(string msg)
        {
        }

        [Conditional("DEBUG")]
        public static void Print(Exception msg)
        {
        }
        [Conditional("DEBUG")]
        public static void Print(Java.Lang.Exception msg)
        {
        }
        [Conditional("DEBUG")]
        public static void Print(object obj, Java.Lang.Exception msg)
        {
        }

        [Conditional("DEBUG")]
        public static void PrintStartBanner(object obj)
        {
        }
    }
}
