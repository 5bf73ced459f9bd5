// Stand-in for the one piece of Unity's editor the game uses: the MenuItem attribute. The player
// in stubs/Player runs a menu item by its path.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public MenuItem(string itemName)
        {
            menuItem = itemName;
        }

        public string menuItem { get; }
    }
}
