/*
 * Wraps one value definition of a DBC signal for display. The constructor copies the definition's
 * layout into read-only properties. Frame receives the raw 64-bit frame, and Value decodes the
 * definition's bit field from it into text. Setting a different Frame raises PropertyChanged for
 * Value, so bound views re-read the decoded text.
 */
using Selvinex.Common;
using System;
using System.ComponentModel;

namespace Melbevex.Controls
{
    /// <summary>
    ///  Input signal value.
    /// </summary>
    public class InputValue : INotifyPropertyChanged
    {
        /// <summary>
        /// Raw frame payload. It stays 0 until the first frame is assigned.
        /// </summary>
        private ulong frame;

        public Selvinex.BKS.DbcSignalValue Definition { get; private set; }
        public string Name { get; private set; }
        public byte Start { get; private set; }
        public byte Size { get; private set; }
        public bool Sign { get; private set; }
        public bool Enumeration { get; private set; }
        public string Type { get; private set; }

        public ulong Frame
        {
            get
            {
                return frame;
            }
            set
            {
                if (frame != value)
                {
                    frame = value;
                    // The notification names Value rather than Frame because Value is computed
                    // from this field on every read.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }
        public string Value
        {
            get
            {
                // The mask has Size low bits set. For Start 8, Size 4 and Frame 0x0A00, the mask
                // is 0xF and bits becomes 0xA.
                ulong mask = 0;
                for (int i = 0; i < Definition.Size; i++)
                    mask |= 1UL << i;
                ulong bits = (Frame >> Definition.Start) & mask;
                // A signed value has its top bit copied into the bits above Size, so 12 bits FFE
                // read as -2.
                if (Definition.Sign && (bits & (1UL << (Definition.Size - 1))) != 0)
                    bits |= ~mask;
                // On little-endian machines data[0] holds the lowest byte. For example, a 4-bit
                // signed field 0xE is extended to ...FFFE, so data[0] is 0xFE and prints as -2.
                byte[] data = BitConverter.GetBytes(bits);
                // One-bit fields are shown as a localized boolean, whatever their declared type.
                if (Definition.Size == 1)
                    return Localizer.GetBooleanString(data[0] > 0);
                if (Definition.Type == Selvinex.BKS.DbcSignalDataType.Integer)
                {
                    if (Definition.Keys.Length > 0)
                    {
                        // Enumeration keys are compared with the low 32 bits of the field. An
                        // unmatched value falls through to numeric text.
                        int index = Array.FindIndex(Definition.Keys, i => i.Key == BitConverter.ToInt32(data, 0));
                        if (index >= 0)
                            return Definition.Keys[index].Value;
                    }
                    // The reader chosen is the smallest of 8, 16, 32 or 64 bits that holds Size,
                    // and the sign extension above makes the signed reads come out negative where
                    // they should.
                    if (Definition.Size <= 8)
                        return Definition.Sign ? ((sbyte)data[0]).ToString() : data[0].ToString();
                    else if (Definition.Size <= 16)
                        return Definition.Sign ? BitConverter.ToInt16(data, 0).ToString() : BitConverter.ToUInt16(data, 0).ToString();
                    else if (Definition.Size <= 32)
                        return Definition.Sign ? BitConverter.ToInt32(data, 0).ToString() : BitConverter.ToUInt32(data, 0).ToString();
                    else
                        return Definition.Sign ? BitConverter.ToInt64(data, 0).ToString() : BitConverter.ToUInt64(data, 0).ToString();
                }
                else if (Definition.Type == Selvinex.BKS.DbcSignalDataType.Float && Definition.Size == 32)
                {
                    float floatValue = BitConverter.ToSingle(data, 0);
                    // Magnitudes below one million print with three decimals, larger ones in
                    // exponent form. Float needs Size 32 and double needs Size 64; any other
                    // combination yields the error word.
                    return floatValue.ToString(Math.Abs(floatValue) < 1e6f ? "f3" : "e");
                }
                else if (Definition.Type == Selvinex.BKS.DbcSignalDataType.Double && Definition.Size == 64)
                {
                    double doubleValue = BitConverter.ToDouble(data, 0);
                    return doubleValue.ToString(Math.Abs(doubleValue) < 1e6f ? "f3" : "e");
                }
                else
                    return Localizer.GetString(Localizer.TEXT_WORD_ERROR);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public InputValue(Selvinex.BKS.DbcSignalValue definition)
        {
            Definition = definition;
            Name = definition.Name;
            Start = definition.Start;
            Size = definition.Size;
            Sign = definition.Sign;
            Enumeration = definition.Keys.Length > 0;
            // Size 1 is labelled Boolean to match how Value renders one-bit fields.
            Type = definition.Size == 1 ? "Boolean" : definition.Type.ToString();
        }
    }
}
