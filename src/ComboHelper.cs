/*
 * Selects the combo box item whose Translation key or text equals a given string, ignoring case,
 * and falls back to the first item when none matches.
 */
namespace ZalreVo
{
    using System;
    using System.Windows.Controls;

    public class ComboHelper
    {
        public static void SelectCombo(ComboBox cb, string s)
        {
            for (int index = 0; index < cb.Items.Count; index++)
            {
                object item = cb.Items[index];
                if (item != null)
                {
                    Translation tr = item as Translation;
                    if (tr != null)
                    {
                        // Translation items match on Key and other items match on ToString, both
                        // uppercased. The first match wins.
                        if (tr.Key.ToUpper() == s.ToUpper())
                        {
                            cb.SelectedIndex = index;
                            return;
                        }
                    }
                    else
                    {
                        if (item.ToString().ToUpper() == s.ToUpper())
                        {
                            cb.SelectedIndex = index;
                            return;
                        }
                    }
                }
            }
            // Reached only when no item matched.
            cb.SelectedIndex = 0;
        }
    }
}
