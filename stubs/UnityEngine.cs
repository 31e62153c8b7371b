// Stand-in for Unity's engine: MonoBehaviour, and GUILayout's text area played on the console.
using System;

namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        public static GUILayoutOption ExpandHeight(bool expand)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption();
        }

        /// <summary>
        /// Prints the text and returns the line typed in its place, or the text when that line is
        /// empty or input has ended.
        /// </summary>
        public static string TextArea(string text, params GUILayoutOption[] options)
        {
            Console.WriteLine("Text area: " + text);
            var typed = Console.ReadLine();
            return string.IsNullOrEmpty(typed) ? text : typed;
        }
    }
}
