using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalvaRel.CommonControlos
{
    /// <summary>
    /// Console text box: Tab completes the command on the caret's line from HintSource.
    /// </summary>
    public class ACRTb : TextBox
    {
        public IList<string> HintSource { get; set; }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Tab && HintSource != null)
            {
                int line = GetLineIndexFromCharacterIndex(CaretIndex);
                string typed = GetLineText(line).TrimEnd('\r', '\n');
                string hint = HintSource.FirstOrDefault(h => h.StartsWith(typed, StringComparison.OrdinalIgnoreCase));
                if (hint != null)
                {
                    int start = GetCharacterIndexFromLineIndex(line);
                    Select(start, typed.Length);
                    SelectedText = hint;
                    CaretIndex = start + hint.Length;
                }
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
