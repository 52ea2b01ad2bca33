// Stands in for the maker's BKS library (replacement written for this project): the codes, flags and levels of a gripping
// module. Every number here is invented for this replacement.
namespace Selvinex.BKS
{
	using System;


	/// <summary>
	/// The code of a module parameter; AdiParameterDescriptor.All describes each one.
	/// </summary>
	public enum BksParameterCode : ushort
	{
		module_type = 0x0100,
		sw_version_txt = 0x0102,
		build_info = 0x0104,
		fieldbus_type = 0x0106,
		firmware_path = 0x0108,
		actual_user = 0x0200,
		login = 0x0202,
		ctrl_authority = 0x0204,
		slave_id = 0x0210,
		plc_sync_output = 0x0212,
		actual_pos = 0x0300,
		set_pos = 0x0302,
		min_pos = 0x0310,
		max_pos = 0x0312,
		min_vel = 0x0314,
		max_vel = 0x0316,
		max_grp_vel = 0x0318,
		min_grp_force = 0x0320,
		max_grp_force = 0x0322,
		max_allow_force = 0x0324,
		grp_pos_margin = 0x0326,
		sys_msg_req = 0x0400,
		sys_msg_buffer = 0x0402,
		dbg_msg_req = 0x0404,
		dbg_msg_buffer = 0x0406,
		statistics = 0x0410,
		reset_reasons = 0x0412,
		internal_params = 0x0414,
		start_fw_flash = 0x0500,
	}


	/// <summary>
	/// A command that a module executes on its own, confirmed by CmdSuccess.
	/// </summary>
	public enum BksCommandCode : byte
	{
		FastStop = 0x11,
		Referencing = 0x12,
		SingleReference = 0x13,
		ZeroVectorSearch = 0x14,
		FactoryReset = 0x21,
		ErasePersistentUserData = 0x22,
	}


	/// <summary>
	/// The control double word that the master writes. Names that callers use for the same bit share its value: FastStop
	/// is set while the module may run (Halt and Jog are the same bit). The name that ToString gives is declared last.
	/// </summary>
	[Flags]
	public enum BksControlFlags : uint
	{
		None = 0,
		Halt = 1u << 0,
		Jog = Halt,
		FastStop = Halt,
		Stop = 1u << 1,
		Ack = 1u << 2,
		PrepShutdown = 1u << 3,
		Softreset = 1u << 4,
		ReleaseBrk = 1u << 5,
		RptCmdTgl = 1u << 6,
		GripDir = 1u << 7,
		Ref = 1u << 8,
		UseProfileAbsolute = 1u << 9,
		PosAbsoluteFlag = UseProfileAbsolute,
		PosAbsolute = UseProfileAbsolute,
		UseProfileRelative = 1u << 10,
		PosRelativeFlag = UseProfileRelative,
		PosRelative = UseProfileRelative,
		JogNeg = 1u << 11,
		JogNegative = JogNeg,
		JogPos = 1u << 12,
		JogPositive = JogPos,
		GrpWp = 1u << 13,
		ReleaseWp = 1u << 14,
		GrpWpAtPos = 1u << 15,
		BrakeTest = 1u << 16,
		GPE = 1u << 17,
		ActivateGpe = GPE,
	}


	/// <summary>
	/// The status double word that a module reports.
	/// </summary>
	[Flags]
	public enum BksStatusFlags : uint
	{
		None = 0,
		ReadyForOp = 1u << 0,
		CtrlAuthorityFb = 1u << 1,
		ReadyForSd = 1u << 2,
		NotFeasible = 1u << 3,
		CmdSuccess = 1u << 4,
		CmdRcvdTgl = 1u << 5,
		Warning = 1u << 6,
		Error = 1u << 7,
		BrakeReleased = 1u << 8,
		SoftlimitReached = 1u << 9,
		Referenced = 1u << 10,
		PosReached = 1u << 11,
		NoWpDetected = 1u << 12,
		WpGripped = 1u << 13,
		WpLost = 1u << 14,
		WpPreGripStarted = 1u << 15,
		WrongWpGripped = 1u << 16,
		GpeActivated = 1u << 17,
	}


	/// <summary>
	/// The user levels of a module, lowest first; NO_ACCESS is above every level, so nobody reaches it.
	/// </summary>
	public enum BksUserLevel
	{
		OPERATOR = 1,
		USER = 2,
		SERVICE = 3,
		ROOT = 4,
		NO_ACCESS = 0xFF,
	}


	/// <summary>
	/// The channel that has the authority to control a module.
	/// </summary>
	public enum BksControlAuthority
	{
		FIELDBUS = 1,
		ETHERNET = 2,
		SERVICE = 3,
	}


	/// <summary>
	/// The fieldbus of a module.
	/// </summary>
	public enum BksFieldbusType
	{
		Unknown = 0,
		Profinet = 1,
		EtherCAT = 2,
		EtherNetIP = 3,
	}


	/// <summary>
	/// The type of a gripping module.
	/// </summary>
	public enum BksGripperType
	{
		EGI_80 = 0x10,
		EGI_40 = 0x11,
		EGU_50 = 0x20,
		EGU_70 = 0x21,
		EGK_25 = 0x30,
		EGK_40 = 0x31,
	}


	/// <summary>
	/// The error and warning codes of a module; 0 is none.
	/// </summary>
	public enum BksErrorCode : byte
	{
		WRN_POS_LIMIT = 0x41,
		WRN_NOT_FEASIBLE = 0x42,
		WRN_FLASH_FAILED = 0x4A,
		ERR_MOVE_BLOCKED = 0xC5,
	}


	/// <summary>
	/// The counters of the statistics parameter, in the order of its values.
	/// </summary>
	public enum BksStatisticsCounter
	{
		PowerOns,
		Movements,
		Grips,
		Errors,
		Warnings,
		OperatingHours,
	}


	/// <summary>
	/// The properties of a parameter beyond its value: REBOOT takes effect after a reboot, FIELDBUS matters only on a
	/// module with a fieldbus.
	/// </summary>
	[Flags]
	public enum AdiParameterFlags
	{
		NONE = 0,
		REBOOT = 1 << 0,
		FIELDBUS = 1 << 1,
	}


	/// <summary>
	/// The groups in which parameters are shown.
	/// </summary>
	public enum AdiParameterGroup
	{
		Identification,
		Access,
		Motion,
		Gripping,
		Diagnostics,
	}


	/// <summary>
	/// Whether the data of a parameter is usable.
	/// </summary>
	public enum AdiParameterValidity
	{
		Valid,
		Invalid,
		OutOfRange,
	}
}
