/*
 * Holds settings for a WPF control as plain properties over private fields. Each setter only
 * stores its value, with no checking and no change notification, so other code must read the
 * values when it needs them.
 */
using System.Windows.Controls;


namespace Galdemex.Windows.DynamicUI
{
    public class RichBox : Control
    {
        /// <summary>
        /// Starts true, so a new instance reports that it has text until this is cleared.
        /// </summary>
        private bool hasText = true;

        public bool HasText { get => hasText; set => hasText = value; }
        
        private string label;

        public string Label { get => label; set => label = value; }
        
        /// <summary>
        /// Stored as raw text; nothing here parses or checks it as a colour.
        /// </summary>
        private string labelColor;

        public string LabelColor { get => labelColor; set => labelColor = value; }
        
        /// <summary>
        /// Starts at None until a position is assigned.
        /// </summary>
        private PositionType labelPosition = PositionType.None;

        public PositionType LabelPosition { get => labelPosition; set => labelPosition = value; }
        
        private int proportional;

        public int Proportional { get => proportional; set => proportional = value; }
        
        private string note;

        public string Note { get => note; set => note = value; }
        
        private string noteColor;

        public string NoteColor { get => noteColor; set => noteColor = value; }
        
        private bool readOnly;

        public bool ReadOnly { get => readOnly; set => readOnly = value; }
        
        private string placeholder;

        public string Placeholder { get => placeholder; set => placeholder = value; }
        
        /// <summary>
        /// Starts true, so a new instance counts as valid.
        /// </summary>
        private bool valid = true;

        public bool Valid { get => valid; set => valid = value; }
        
        /// <summary>
        /// Nullable, so null stays distinct from an explicit false.
        /// </summary>
        private bool? pinned;

        public bool? Pinned { get => pinned; set => pinned = value; }
        
        private bool confirmed;

        public bool Confirmed { get => confirmed; set => confirmed = value; }
        
        private InputType inputType;

        public InputType InputType { get => inputType; set => inputType = value; }
    }
}
