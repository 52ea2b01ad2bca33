/*
 * Builds the multi-line text that describes one module item and pushes it to the item and, when
 * present, to its operation's module view. The text is the module identifier, then the user level,
 * the control authority and the product name with the firmware, each on its own line and each only
 * when known. Every property setter calls Refresh only when the value actually changes, so the
 * text is rebuilt on each effective change. Setting the firmware also parses it into a version and
 * may set the fieldbus, which triggers its own Refresh.
 */
using System;
using System.Text;

using Selvinex.BKS;
using Selvinex.Common;

namespace Melbevex.Controls
{
    public class ModuleItemSummary
    {
        private readonly ModuleItem item;
        /// <summary>
        /// The nullable fields mean "not yet known"; Refresh leaves out the matching line while a
        /// field is null.
        /// </summary>
        private BksUserLevel? user;
        private BksControlAuthority? authority;
        private BksGripperType? type;
        private BksFieldbusType? fieldbus;
        private string firmware;
        private Version version;
        private string product;

        public BksUserLevel? User
        {
            get => user;
            set
            {
                if (user != value)
                {
                    user = value;
                    Refresh();
                }
            }
        }
        public BksControlAuthority? Authority
        {
            get => authority;
            set
            {
                if (authority != value)
                {
                    authority = value;
                    Refresh();
                }
            }
        }
        public BksGripperType? Type
        {
            get => type;
            set
            {
                if (type != value)
                {
                    type = value;
                    Refresh();
                }
            }
        }
        public BksFieldbusType? Fieldbus
        {
            get => fieldbus;
            set
            {
                if (fieldbus != value)
                {
                    fieldbus = value;
                    Refresh();
                }
            }
        }
        public string Firmware
        {
            get => firmware;
            set
            {
                if (firmware != value)
                {
                    firmware = value;
                    // A blank or unparseable string leaves version null, which the Version
                    // property turns into all int.MaxValue components.
                    version = !string.IsNullOrWhiteSpace(firmware) && System.Version.TryParse(firmware, out Version result) ? result : null;
                    // An unparsed firmware reports Major as int.MaxValue, so only a parsed version
                    // such as "1.4" reaches this branch; the Fieldbus setter refreshes on its own
                    // before the Refresh below.
                    if (Version.Major == 1)
                        Fieldbus = BksFieldbusType.Profinet;
                    Refresh();
                }
            }
        }
        /// <summary>
        /// Because of the int.MaxValue fallback, an unknown firmware compares above any parsed
        /// version, e.g. above 99.0.
        /// </summary>
        public Version Version => version ?? new Version(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue);
        public string Product => product;
        /// <summary>
        /// Null while the gripper type is unknown, otherwise whatever Bks.HasBrake reports for that
        /// type.
        /// </summary>
        public bool? Brake => type.HasValue ? Bks.HasBrake(type.Value) : (bool?)null;

        public ModuleItemSummary(ModuleItem item)
        {
            this.item = item;
            // Starting both strings empty makes the first Refresh produce the identifier alone.
            product = firmware = string.Empty;
            Refresh();
        }

        public void Refresh()
        {
            var stringBuilder = new StringBuilder((item.Module is BksModuleWeb moduleWeb) ? moduleWeb.ExtendedIdentifier : item.Module.Identifier);
            if (user.HasValue)
                stringBuilder.AppendFormat("\n" + Localizer.GetString(Localizer.TEXT_LABEL_USER_X, user));

            if (authority.HasValue)
                stringBuilder.AppendFormat("\n" + Localizer.GetString(Localizer.TEXT_LABEL_CONTROL_AUTHORITY_X, authority));

            // The product name is recomputed on each Refresh from the type and fieldbus, so
            // changing either updates it.
            product = type.HasValue ? Bks.GetProductName(type.Value, fieldbus) : string.Empty;
            // With product "P" and firmware "1.2" the line is "P 1.2"; with only one of them
            // known, just that one is shown.
            if (!string.IsNullOrWhiteSpace(product) && !string.IsNullOrWhiteSpace(firmware))
                stringBuilder.AppendFormat("\n" + product + " " + firmware);
            else if (!string.IsNullOrWhiteSpace(product))
                stringBuilder.AppendFormat("\n" + product);
            else if (!string.IsNullOrWhiteSpace(firmware))
                stringBuilder.AppendFormat("\n" + firmware);

            item.ModuleInfo = stringBuilder.ToString();

            // Without an operation only item.ModuleInfo is updated; with one, the image and text
            // are copied into its left panel's view as well.
            if (item.Operation != null)
            {
                item.Operation.leftPanel.moduleView.ImageSource = item.ImageSource;
                item.Operation.leftPanel.moduleView.ModuleInfo = item.ModuleInfo;
            }
        }
    }
}
