// Stand-in for the Unity editor's play mode: calls the [MenuItem] method with the path given as the
// first argument (it builds a scene), plays that scene in the engine stand-in's frame loop, reads
// commands from standard input and prints the screen after each one.
//   click NAME · drag NAME NAME · enter NAME · exit NAME · key NAME · wait SECONDS · show · quit
// A name with spaces goes in double quotes when it is not the last word.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEditor;
using UnityEngine;

namespace UnityStandIn
{
    public static class Player
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            Dictionary<string, MethodInfo> items = MenuItems();
            string path = args.Length > 0 ? args[0] : "";
            if (!items.TryGetValue(path, out MethodInfo item))
            {
                Console.WriteLine(items.Count == 0
                    ? "No menu item \"" + path + "\": the loaded assemblies have no [MenuItem]."
                    : "No menu item \"" + path + "\". Menu items:\n  " + string.Join("\n  ", items.Keys));
                return 1;
            }

            item.Invoke(null, null);
            Engine.Step();
            Console.Write(Engine.Screen());

            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (Run(line.Trim())) Console.Write(Engine.Screen());
            }

            PlayerPrefs.Save();
            return 0;
        }

        /// <summary>
        /// Runs one command; false when there is nothing new to show.
        /// </summary>
        private static bool Run(string line)
        {
            List<string> words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            if (words.Count == 0) return false;
            string rest = string.Join(" ", words.Skip(1));
            switch (words[0].ToLowerInvariant())
            {
                case "click": return Settle(Engine.Click(rest));
                case "enter": return Settle(Engine.PointerEnter(rest));
                case "exit": return Settle(Engine.PointerExit(rest));
                case "key": return Settle(Engine.Key(rest));
                case "drag": return words.Count == 3 && Settle(Engine.Drag(words[1], words[2]));
                case "wait":
                    Engine.Wait(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                    return true;
                case "show": return true;
                case "quit":
                    Engine.QuitRequested = true;
                    return false;
                default:
                    Console.WriteLine("Commands: click NAME, drag NAME NAME, enter NAME, exit NAME, key NAME, wait SECONDS, show, quit");
                    return false;
            }
        }

        /// <summary>
        /// A player's next action comes a few frames after the last, so what one input sets off
        /// within those frames shows on the screen printed after it.
        /// </summary>
        private static bool Settle(bool done)
        {
            if (done) Engine.Wait(2 * Engine.FrameTime);
            return done;
        }

        private static Dictionary<string, MethodInfo> MenuItems()
        {
            var items = new Dictionary<string, MethodInfo>();
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }

                foreach (Type type in assembly.GetTypes())
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        foreach (MenuItem attribute in method.GetCustomAttributes<MenuItem>()) items[attribute.menuItem] = method;
                    }
                }
            }

            return items;
        }
    }
}
