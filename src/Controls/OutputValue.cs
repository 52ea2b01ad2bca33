/*
 * Holds one DBC signal definition next to its button and turns text the user types into a 64-bit
 * frame value with the signal's bits at their start position. The constructor copies name, start,
 * size, sign and type from the definition. SetValue then reads the text as hex bytes, as an
 * integer of the signal's size, or as a float or double. The resulting bytes are padded to eight
 * and shifted into place. Frame and TextHintEmpty raise PropertyChanged only when their value
 * really changes, so bindings refresh once per change.
 */
using Selvinex.BKS;
using Selvinex.Common;
using System;
using System.ComponentModel;

namespace Melbevex.Controls
{
    public class OutputValue : INotifyPropertyChanged
    {
        public DbcSignalValue Definition { get; private set; }
        public RoundButton Button { get; private set; }
        public string Name { get; private set; }
        public byte Start { get; private set; }
        public byte Size { get; private set; }
        public bool Sign { get; private set; }
        public bool Enumeration { get; private set; }
        public string Type { get; private set; }
        /// <summary>
        /// A one-bit signal counts as having a value list even without keys, presumably a
        /// true/false choice.
        /// </summary>
        public bool HasValueList => Definition.Size == 1 || Definition.Keys.Length != 0;

        ulong? frame;
        /// <summary>
        /// Null means the current text gave no usable value.
        /// </summary>
        public ulong? Frame
        {
            get => frame;
            set
            {
                if (frame != value)
                {
                    frame = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Frame)));
                }
            }
        }
        string hint;
        public string TextHintEmpty
        {
            get => hint;
            set
            {
                if (hint != value)
                {
                    hint = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextHintEmpty)));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged = null;

        public OutputValue(DbcSignalValue definition, RoundButton button)
        {
            Definition = definition;
            Button = button;
            Name = definition.Name;
            Start = definition.Start;
            Size = definition.Size;
            Sign = definition.Sign;
            Enumeration = definition.Keys.Length != 0;
            // One-bit signals are labelled "Boolean" whatever their declared data type.
            Type = definition.Size == 1 ? "Boolean" : definition.Type.ToString();
        }
        public void SetValue(string text)
        {
            byte[] bytes = null;
            try
            {
                // Text starting with 0x, after any leading spaces, takes the hex path, and its
                // byte count must fit within Size/8 bytes. For example, a 16-bit signal accepts at
                // most two bytes.
                if (text.TrimStart().StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
                {
                    if ((bytes = Bytes.Parse(text)).Length > Definition.Size/8)
                    {
                        bytes = null;
                    }
                }
                else
                {
                    if (Definition.Type == DbcSignalDataType.Integer)
                    {
                        if (Definition.Size == 8)
                        {
                            // A signed value is parsed as sbyte and cast to its two's-complement
                            // byte, so "-1" becomes 0xFF.
                            bytes = new byte[] { Definition.Sign ? (byte)sbyte.Parse(text) : byte.Parse(text) };
                        }
                        else if (Definition.Size == 16)
                        {
                            // BitConverter.GetBytes yields the value's bytes in machine byte
                            // order, two bytes for these 16-bit types.
                            bytes = Definition.Sign ? BitConverter.GetBytes(short.Parse(text)) : BitConverter.GetBytes(ushort.Parse(text));
                        }
                        else if (Definition.Size == 32)
                        {
                            if (Single.TryParse(text, out float f))
                            {
                                // Floating point single
                                bytes = BitConverter.GetBytes(f);
                            }
                            bytes = Definition.Sign ? BitConverter.GetBytes(int.Parse(text)) : BitConverter.GetBytes(uint.Parse(text));
                        }
                        else
                        {
                            if (Double.TryParse(text, out double d))
                            {
                                // Floating point double
                                bytes = BitConverter.GetBytes(d);
                            }
                            bytes = Definition.Sign ? BitConverter.GetBytes(long.Parse(text)) : BitConverter.GetBytes(ulong.Parse(text));
                        }
                    }
                    else if (Definition.Type == DbcSignalDataType.Float && Definition.Size == 32)
                    {
                        // Float and double types are parsed only when the size matches them; any
                        // other pairing leaves bytes null.
                        bytes = BitConverter.GetBytes(float.Parse(text));
                    }
                    else if (Definition.Type == DbcSignalDataType.Double && Definition.Size == 64)
                    {
                        bytes = BitConverter.GetBytes(double.Parse(text));
                    }
                }
            }
            catch { }

            if (bytes != null)
            {
                // Padding with zero bytes to eight lets ToUInt64 read a full word from shorter
                // arrays.
                Array.Resize(ref bytes, 8);
                // The shift moves the value to the signal's bit position. For example, 0x12 with
                // Start 8 gives 0x1200, and bits pushed past bit 63 are lost.
                Frame = BitConverter.ToUInt64(bytes, 0) << Definition.Start;
            }
            else
            {
                Frame = null;
            }
        }
    }
}
