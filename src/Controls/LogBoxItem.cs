/*
 * Holds one log row: its message, its display brush, a running Index, its neighbours in the chain,
 * and the selection and focus flags that the view binds to. The Index comes from a static counter
 * shared by every instance, so rows created later get higher Index values. The LogBox relies on
 * this for ordering and for its row arithmetic.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Melbevex.Controls
{
    class LogBoxItem : INotifyPropertyChanged
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Fields
        /// <summary>
        /// Each instance fetches its brushes from the application resources, so those resources
        /// must exist whenever an item is created; only the brush chosen in the constructor is
        /// used.
        /// </summary>
        private readonly SolidColorBrush black = new SolidColorBrush(Colors.Black);
        private readonly SolidColorBrush red = (SolidColorBrush)Application.Current.Resources["BrushSelvinexRed"];
        private readonly SolidColorBrush orange = (SolidColorBrush)Application.Current.Resources["BrushSelvinexOrange"];
        private readonly SolidColorBrush pink = (SolidColorBrush)Application.Current.Resources["BrushSelvinexPink"];
        private readonly SolidColorBrush purple = (SolidColorBrush)Application.Current.Resources["BrushSelvinexPurple"];
        private readonly SolidColorBrush cyan = (SolidColorBrush)Application.Current.Resources["BrushSelvinexCyan"];
        private readonly SolidColorBrush green = (SolidColorBrush)Application.Current.Resources["BrushSelvinexGreen"];

        /// <summary>
        /// Shared across all instances and never reset.
        /// </summary>
        private static ulong index = 0;

        private bool selected = false;
        private bool focused = false;
        #endregion

        #region Properties
        public ulong Index
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }

        public SolidColorBrush Brush
        {
            get;
            private set;
        }

        public LogBoxItem Previous
        {
            get;
            internal set;
        }

        public LogBoxItem Next
        {
            get;
            internal set;
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change, so setting the same value again does not
        /// refresh the binding.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected != value)
                {
                    selected = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        public bool IsFocused
        {
            get
            {
                return focused;
            }
            set
            {
                if (focused != value)
                {
                    focused = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFocused"));
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The next Index is taken before anything else, so a color missing from the switch still
        /// uses up a number before NotSupportedException is thrown.
        /// </summary>
        public LogBoxItem(string message, LogBoxColor color)
        {
            Index = index++;

            Message = message;

            switch (color)
            {
                case LogBoxColor.Black:
                { Brush = black; break; }
                case LogBoxColor.Red:
                { Brush = red; break; }
                case LogBoxColor.Orange:
                { Brush = orange; break; }
                case LogBoxColor.Pink:
                { Brush = pink; break; }
                case LogBoxColor.Purple:
                { Brush = purple; break; }
                case LogBoxColor.Cyan:
                { Brush = cyan; break; }
                case LogBoxColor.Green:
                { Brush = green; break; }
                default:
                { throw new NotSupportedException(); }
            }
        }
        #endregion
    }
}
