namespace Melbevex.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using Melbevex.Scripting;
	using Selvinex.BKS;
	using Selvinex.Common;
	using Selvinex.IO;
	using Xunit;


	/// <summary>
	/// Script instructions run on the program's demo module, and script files.
	/// </summary>
	public class ScriptTests
	{
		/// <summary>
		/// The socket of the demo module, as InteractionEngine makes it from the embedded .prmx.
		/// </summary>
		internal static BksSocket CreateDemoSocket() {
			using (var stream = Utils.FindResources(typeof(InteractionEngine).Assembly, ".prmx").Single()) {
				return new VirtualSocket(new HilscherEthernetip(0x0), stream);
			}
		}

		/// <summary>
		/// Runs an instruction as a BksTaskExecuteInstruction that ScriptPanel.CheckProgram enqueues again whenever the
		/// instruction is ready, until it is complete.
		/// </summary>
		private static List<string> Run(ScriptInstruction instruction, BksSocket socket) {
			var messages = new List<string>();
			instruction.Reset();
			for (var end = DateTime.Now.AddSeconds(5); !instruction.IsComplete; Thread.Sleep(10)) {
				Assert.True(DateTime.Now < end, instruction + " is not complete");
				if (instruction.IsReady) {
					messages.AddRange(instruction.Execute(socket));
				}
			}
			return messages;
		}

		[Fact]
		public void ScriptMovesGripsAndWaitsForAStatus() {
			var socket = CreateDemoSocket();
			Run(new InstructionSetOperational(), socket);
			Run(new InstructionMoveToPosition(60.0, 100.0, false), socket);
			var status = socket.ReadStatus();
			Assert.True(status.Flags.HasFlag(BksStatusFlags.PosReached));
			Assert.Equal(60000, status.Position);
			// Closes from 60 mm with the minimum force onto the workpiece of the demo module.
			Run(new InstructionGripWorkpiece(double.MinValue, null, null, true), socket);
			Run(new InstructionWaitForStatus(BksStatusFlags.WpGripped, false, 1000), socket);
			Assert.Throws<ErrorInfo>(() => Run(new InstructionWaitForStatus(BksStatusFlags.Error, false, 200), socket));
			// The release goes back to where the grip started; a second one has nothing to release.
			Run(new InstructionReleaseWorkpiece(), socket);
			Assert.Equal(60000, socket.ReadStatus().Position);
			Assert.Single(Assert.Throws<ErrorInfo>(() => Run(new InstructionReleaseWorkpiece(), socket)).Notices);
		}

		[Fact]
		public void JogToBlockEndsAtTheWorkpieceOrAtTheSoftLimit() {
			var socket = CreateDemoSocket();
			Run(new InstructionSetOperational(), socket);
			Run(new InstructionMoveToPosition(42.0, double.MaxValue, false), socket);
			// Blocked by the workpiece at 40 mm: the error is acknowledged and the step ends.
			Run(new InstructionJogToBlock(false), socket);
			var status = socket.ReadStatus();
			Assert.Equal((40000, false), (status.Position, status.Flags.HasFlag(BksStatusFlags.Error)));
			// Nothing stands between the jaws and 80 mm: the soft limit ends the step.
			Run(new InstructionJogToBlockV52(true, double.MaxValue), socket);
			status = socket.ReadStatus();
			Assert.Equal((80000, BksErrorCode.WRN_POS_LIMIT), (status.Position, status.WarningCode));
		}

		[Fact]
		public void ScriptSetsAndAssertsANumericParameter() {
			var socket = CreateDemoSocket();
			Run(new InstructionSetNumericParameter(BksParameterCode.set_pos, 30.0), socket);
			Run(new InstructionAssertNumericParameter(BksParameterCode.set_pos, 29.5, 30.5), socket);
			Assert.Throws<ErrorInfo>(() => Run(new InstructionAssertNumericParameter(BksParameterCode.set_pos, 0.0, 10.0), socket));
			// Neither a value out of range nor a text parameter is written.
			Assert.Throws<ErrorInfo>(() => Run(new InstructionSetNumericParameter(BksParameterCode.set_pos, 500.0), socket));
			Assert.Throws<ErrorInfo>(() => Run(new InstructionSetNumericParameter(BksParameterCode.sw_version_txt, 1.0), socket));
			Assert.Equal(30.0, socket.ReadParameter(BksParameterCode.set_pos).GetValue());
		}

		[Fact]
		public void GoToLineExpiresAfterItsLimitInEachRun() {
			var socket = CreateDemoSocket();
			var jump = new InstructionGoToLine(1, 2);
			var expired = new List<bool>();
			for (int i = 0; i < 3; i++) {
				Run(jump, socket);
				expired.Add(jump.HasExpired);
			}
			Assert.Equal(new[] { false, false, true }, expired);
			jump.Initialize();
			Run(jump, socket);
			Assert.False(jump.HasExpired);
		}

		[Fact]
		public void SavedScriptLoadsBackAsTheSameInstructions() {
			var script = new ScriptInstruction[] {
				new InstructionAcquireAuthority(),
				new InstructionSetOperational(),
				new InstructionMoveToPosition(double.MaxValue, 12.5, true),
				new InstructionMoveToPositionV5(20.25, double.MaxValue, true, true),
				new InstructionGripWorkpiece(100.0, 30.0, double.MaxValue, false),
				new InstructionGripWorkpieceV5(double.MaxValue, 10.0, 15.5, false, true),
				new InstructionReleaseWorkpiece(),
				new InstructionJogToBlock(false),
				new InstructionJogToBlockV52(false, 25.0),
				new InstructionSetNumericParameter(BksParameterCode.max_vel, 150.5),
				new InstructionAssertNumericParameter(BksParameterCode.actual_pos, -1.5, 2.25),
				new InstructionPauseExecution(1500),
				new InstructionGoToLine(2, 3),
				new InstructionSetControlOutput(BksControlFlags.FastStop | BksControlFlags.PosAbsolute, 40.0, 50.0, 60.0),
				new InstructionSetControlOutputV5(BksControlFlags.FastStop | BksControlFlags.GrpWp, 41.0, 51.0, 61.0),
				new InstructionWaitForStatus(BksStatusFlags.PosReached | BksStatusFlags.Referenced, true, 1500),
			};
			string file = Path.GetTempFileName(), again = Path.GetTempFileName();
			try {
				ScriptInstruction.Save(file, script);
				var loaded = ScriptInstruction.Load(file);
				Assert.Equal(script.Select(i => i.ToString()), loaded.Select(i => i.ToString()));
				ScriptInstruction.Save(again, loaded);
				Assert.Equal(File.ReadAllText(file), File.ReadAllText(again));
			}
			finally {
				File.Delete(file);
				File.Delete(again);
			}
		}
	}
}
