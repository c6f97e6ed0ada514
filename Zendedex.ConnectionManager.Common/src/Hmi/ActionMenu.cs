/*
 * Builds a tree of menu entries. Each node holds a caption, an optional asynchronous action and a
 * tag. AddOption appends a child node and returns it, so deeper levels can be added to the
 * returned node.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Common.Hmi
{
    /// <summary>
    /// A node of a text menu: a caption, an optional action, and the options below it.
    /// </summary>
    public class ActionMenu
    {
        public ActionMenu(string caption, Func<Task> action = null, string tag = null)
        {
            Caption = caption;
            Action = action;
            Tag = tag;
        }

        public string Caption { get; }

        public string Tag { get; set; }

        public Func<Task> Action { get; }

        public List<ActionMenu> Options { get; } = new List<ActionMenu>();

        /// <summary>
        /// Wraps a synchronous action in a task-returning delegate. Even a null action yields a
        /// non-null delegate that does nothing, so options made this way always have an Action to
        /// call.
        /// </summary>
        public ActionMenu AddOption(string caption, Action action, string tag = null)
        {
            return AddOption(caption, () => { action?.Invoke(); return Task.CompletedTask; }, tag);
        }

        public ActionMenu AddOption(string caption, Func<Task> action, string tag = null)
        {
            var option = new ActionMenu(caption, action, tag);
            Options.Add(option);
            return option;
        }
    }
}
