// Stands in for the maker's BKS library (replacement written for this project): names and facts about modules, their
// flags, parameters and codes. Short names, product names and descriptions are invented for this replacement.
namespace Selvinex.BKS
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Selvinex.Common;


	/// <summary>
	/// Texts and facts derived from the codes and flags of a module.
	/// </summary>
	public static class Bks
	{
		private static readonly Dictionary<BksControlFlags, string> controlShortNames = new Dictionary<BksControlFlags, string> {
			{ BksControlFlags.FastStop, "FSTOP" },
			{ BksControlFlags.Stop, "STOP" },
			{ BksControlFlags.Ack, "ACK" },
			{ BksControlFlags.PrepShutdown, "PSD" },
			{ BksControlFlags.Softreset, "SRST" },
			{ BksControlFlags.ReleaseBrk, "RBRK" },
			{ BksControlFlags.RptCmdTgl, "RCTGL" },
			{ BksControlFlags.GripDir, "GDIR" },
			{ BksControlFlags.Ref, "REF" },
			{ BksControlFlags.PosAbsolute, "PABS" },
			{ BksControlFlags.PosRelative, "PREL" },
			{ BksControlFlags.JogNegative, "JOG-" },
			{ BksControlFlags.JogPositive, "JOG+" },
			{ BksControlFlags.GrpWp, "GRIP" },
			{ BksControlFlags.ReleaseWp, "RLS" },
			{ BksControlFlags.GrpWpAtPos, "GRIPP" },
			{ BksControlFlags.BrakeTest, "BTEST" },
			{ BksControlFlags.ActivateGpe, "GPE" },
		};

		private static readonly Dictionary<BksStatusFlags, string> statusShortNames = new Dictionary<BksStatusFlags, string> {
			{ BksStatusFlags.ReadyForOp, "RDY" },
			{ BksStatusFlags.CtrlAuthorityFb, "CAFB" },
			{ BksStatusFlags.ReadyForSd, "RSD" },
			{ BksStatusFlags.NotFeasible, "NFEAS" },
			{ BksStatusFlags.CmdSuccess, "CSUC" },
			{ BksStatusFlags.CmdRcvdTgl, "CRTGL" },
			{ BksStatusFlags.Warning, "WRN" },
			{ BksStatusFlags.Error, "ERR" },
			{ BksStatusFlags.BrakeReleased, "BRK" },
			{ BksStatusFlags.SoftlimitReached, "SLIM" },
			{ BksStatusFlags.Referenced, "REFD" },
			{ BksStatusFlags.PosReached, "PREACH" },
			{ BksStatusFlags.NoWpDetected, "NOWP" },
			{ BksStatusFlags.WpGripped, "WPGR" },
			{ BksStatusFlags.WpLost, "WPLOST" },
			{ BksStatusFlags.WpPreGripStarted, "PREGR" },
			{ BksStatusFlags.WrongWpGripped, "WRONGWP" },
			{ BksStatusFlags.GpeActivated, "GPEACT" },
		};

		private static readonly Dictionary<BksErrorCode, LocalizerText> errorDescriptions = new Dictionary<BksErrorCode, LocalizerText> {
			{ BksErrorCode.WRN_POS_LIMIT, ("The position limit is reached", "Die Positionsgrenze ist erreicht") },
			{ BksErrorCode.WRN_NOT_FEASIBLE, ("The command cannot be executed in the present state", "Der Befehl ist im aktuellen Zustand nicht ausführbar") },
			{ BksErrorCode.WRN_FLASH_FAILED, ("Flashing the firmware has failed", "Das Flashen der Firmware ist fehlgeschlagen") },
			{ BksErrorCode.ERR_MOVE_BLOCKED, ("The movement is blocked", "Die Bewegung ist blockiert") },
		};

		/// <summary>
		/// The short name of one control flag, or its hex value when it has none.
		/// </summary>
		public static string GetControlFlagShortName(BksControlFlags flag) {
			return controlShortNames.TryGetValue(flag, out string name) ? name : string.Format("0x{0:X8}", (uint)flag);
		}

		/// <summary>
		/// The short name of one status flag, or its hex value when it has none.
		/// </summary>
		public static string GetStatusFlagShortName(BksStatusFlags flag) {
			return statusShortNames.TryGetValue(flag, out string name) ? name : string.Format("0x{0:X8}", (uint)flag);
		}

		/// <summary>
		/// The short names of the set control flags, lowest bit first.
		/// </summary>
		public static string[] GetControlShortNames(BksControlFlags flags) {
			return Enumerable.Range(0, 32).Select(i => (BksControlFlags)(1u << i)).Where(i => flags.HasFlag(i)).Select(GetControlFlagShortName).ToArray();
		}

		/// <summary>
		/// The short names of the set status flags, lowest bit first.
		/// </summary>
		public static string[] GetStatusShortNames(BksStatusFlags flags) {
			return Enumerable.Range(0, 32).Select(i => (BksStatusFlags)(1u << i)).Where(i => flags.HasFlag(i)).Select(GetStatusFlagShortName).ToArray();
		}

		/// <summary>
		/// The code as hex with the name of its parameter, e.g. "0x0312 max_pos".
		/// </summary>
		public static string GetParameterIdentifier(BksParameterCode code) {
			return AdiParameterDescriptor.Find(code)?.ToString() ?? string.Format("0x{0:X4}", (ushort)code);
		}

		/// <summary>
		/// The name of a warning or error code, or its hex value when it has none.
		/// </summary>
		public static string GetErrorName(BksErrorCode code) {
			return Enum.IsDefined(typeof(BksErrorCode), code) ? code.ToString() : string.Format("0x{0:X2}", (byte)code);
		}

		/// <summary>
		/// What a warning or error code means.
		/// </summary>
		public static string GetErrorDescription(BksErrorCode code) {
			return errorDescriptions.TryGetValue(code, out LocalizerText text) ? Localizer.GetString(text) : Localizer.GetString(("No description", "Keine Beschreibung"));
		}

		/// <summary>
		/// The product name of a module type, with its fieldbus when known, e.g. "EGU 50 Profinet".
		/// </summary>
		public static string GetProductName(BksGripperType type, BksFieldbusType? fieldbus) {
			return Strings.WordSequence(type.ToString().Replace('_', ' '), fieldbus.HasValue && fieldbus != BksFieldbusType.Unknown ? fieldbus.ToString() : null);
		}

		public static bool IsEGU(BksGripperType type) {
			return type.ToString().StartsWith("EGU_", StringComparison.Ordinal);
		}

		public static bool IsEGK(BksGripperType type) {
			return type.ToString().StartsWith("EGK_", StringComparison.Ordinal);
		}

		/// <summary>
		/// Whether the module type has a brake (those of the EGU and EGK series do).
		/// </summary>
		public static bool HasBrake(BksGripperType type) {
			return IsEGU(type) || IsEGK(type);
		}
	}
}
