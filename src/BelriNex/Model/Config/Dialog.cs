using System.Collections.Generic;
using Common.Nexus;

namespace BelriNex.Model.Config {
    /// <summary>
    /// A dialog is a struct holding a list of lines; each DialogItem has a speaker Npc, text, a
    /// stat id and an integer Dark, which defaults to 0. Item ToString shows only Npc and Text.
    /// </summary>
    public struct Dialog {
        public IList<DialogItem> Items;

        public override string ToString() {
            return string.Format("{{Items: {0}}}", Output.Enumerable(Items));
        }
    }

    public class DialogItem {
        public string Npc;
        public string Text;
        public string StatId;
        public int Dark;

        public DialogItem() {}

        public DialogItem(string npc, string text, string statId, int dark = 0) {
            Npc = npc;
            Text = text;
            StatId = statId;
            Dark = dark;
        }

        public override string ToString() {
            return string.Format("{{Npc: {0}, Text: {1}}}", Npc, Text);
        }
    }
}
