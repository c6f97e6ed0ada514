/*
 * Runs a console loop that draws the menu, reads one line, and then either leaves, runs the chosen
 * entry or narrows the list. Running an entry awaits its action first and then opens a nested menu
 * on its children, so one choice can descend several levels before Show returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Common.Hmi
{
    /// <summary>
    /// An ActionMenu shown on the text console: lists its options by number, reads the choice
    /// (or, with ShowSearch, a text that filters the options) and runs the chosen option.
    /// </summary>
    public class ConsoleActionMenu : ActionMenu
    {
        public ConsoleActionMenu(string title) : base(title)
        {
        }

        public string BreadcrumbHeader { get; set; }

        public bool ShowSearch { get; set; }

        public async Task Show(bool clear = false)
        {
            if (clear)
                Console.Clear();

            // shown starts as the full list and is replaced by each search result; the printed
            // numbers always refer to the current shown list.
            IList<ActionMenu> shown = Options;
            while (true)
            {
                if (!string.IsNullOrEmpty(BreadcrumbHeader))
                    Console.WriteLine(BreadcrumbHeader);
                Console.WriteLine(Caption);
                for (var i = 0; i < shown.Count; i++)
                    Console.WriteLine(string.IsNullOrEmpty(shown[i].Tag) ? $"{i + 1}. {shown[i].Caption}" : $"{i + 1}. {shown[i].Caption} [{shown[i].Tag}]");
                Console.WriteLine(ShowSearch ? "0. Back  (or type text to search)" : "0. Back");

                var input = Console.ReadLine();
                // End of input, where ReadLine returns null, leaves the menu just as 0 does.
                if (input == null || input.Trim() == "0")
                    return;

                // A number outside 1..Count, such as 5 when four entries are shown, is not
                // rejected here but falls through to the search step. A valid choice closes this
                // menu once the entry has run.
                if (int.TryParse(input.Trim(), out var number) && number >= 1 && number <= shown.Count)
                {
                    await Run(shown[number - 1]).ConfigureAwait(false);
                    return;
                }

                // Each search filters the full Options, not the last result, by case-insensitive
                // substring. Blank text matches every non-null caption and so restores the list.
                // Without ShowSearch, bad input just redraws the menu.
                if (ShowSearch)
                    shown = Options.Where(o => o.Caption != null && o.Caption.IndexOf(input.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
        }

        private static async Task Run(ActionMenu option)
        {
            if (option.Action != null)
                await option.Action().ConfigureAwait(false);

            if (option.Options.Count > 0)
            {
                // The nested menu inherits neither BreadcrumbHeader nor ShowSearch from the menu
                // that opened it.
                var sub = new ConsoleActionMenu(option.Caption);
                sub.Options.AddRange(option.Options);
                await sub.Show().ConfigureAwait(false);
            }
        }
    }
}
