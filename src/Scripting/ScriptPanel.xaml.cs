/*
 * Hosts three script programs in collapsible boxes, a custom one and two predefined loops, and
 * runs one of them at a time against the target module. StartProgram marks the program and its
 * first entry as running and enqueues a task for that entry. CheckProgram then moves through the
 * entries as tasks finish, following go-to-line jumps. The fields program, entries, active and
 * task hold the shared run state. StopProgram clears the running marks and switches off the script
 * bar button.
 */
using Melbevex.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Selvinex.Common;

namespace Melbevex.Scripting
{
    public partial class ScriptPanel : UserControl, ILocalizable, IModuleItemControl
    {
        /// <summary>
        /// Run state: the program and entries being executed, the index of the current entry, and
        /// its task. StopProgram leaves these set, and CheckProgram ignores them once the program
        /// is no longer running.
        /// </summary>
        private ScriptProgram program;
        private ScriptEntry[] entries;
        private int active;
        private BksTaskExecuteInstruction task;
        
        public ScriptPanel()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The custom program gets true and the two loops get false. All three are created
                // only outside the designer.
                this.collapsibleBoxCustomProgram.Content = new ScriptProgram(true);
                this.collapsibleBoxSlowLoop.Content = new ScriptProgram(false);
                this.collapsibleBoxFastLoop.Content = new ScriptProgram(false);
            }
            Selvinex.Common.Localizer.SubscribeCultureChange(this, true);
        }

        public void OnCultureChange()
        {
            this.collapsibleBoxCustomProgram.Header = Selvinex.Common.Localizer.GetString(("Custom program", "Benutzerdefiniertes Programm"));
            this.collapsibleBoxCustomProgram.Info = Selvinex.Common.Localizer.GetString(("Editable script flow:\nHere the user defines his own script sequence", "Editierbarer Skriptablauf:\nHier definiert der Benutzer seine eigene Skriptsequenz"));
            this.collapsibleBoxSlowLoop.Header = Selvinex.Common.Localizer.GetString(("Slow loop", "Langsame Schleife"));
            this.collapsibleBoxSlowLoop.Info = Selvinex.Common.Localizer.GetString(("Predefined script flow:\nCyclic movement between the outer positions with the minimum velocity", "Vordefinierter Skriptablauf:\nZyklische Bewegung zwischen den äußeren Positionen mit der minimalen Geschwindigkeit"));
            this.collapsibleBoxFastLoop.Header = Selvinex.Common.Localizer.GetString(("Fast loop", "Schnelle Schleife"));
            this.collapsibleBoxFastLoop.Info = Selvinex.Common.Localizer.GetString(("Predefined script flow:\nCyclic movement between the outer positions with the maximum velocity", "Vordefinierter Skriptablauf:\nZyklische Bewegung zwischen den äußeren Positionen mit der maximalen Geschwindigkeit"));
        }

        public void OnModuleChange(ModuleItem item)
        {
            // Any run is stopped first, so CheckProgram cannot advance an old task into the
            // replaced entries.
            this.StopProgram();
            (this.collapsibleBoxCustomProgram.Content as ScriptProgram).SetInstructions(new InstructionSetOperational() );
            (this.collapsibleBoxSlowLoop.Content as ScriptProgram).SetInstructions( new InstructionSetOperational() ,
                                                                                    new InstructionMoveToPositionV5(double.MinValue, double.MinValue, false, false),
                                                                                    new InstructionMoveToPositionV5(double.MaxValue, double.MinValue, false, false),
                                                                                    new InstructionGoToLine(2, null)  );
            (this.collapsibleBoxFastLoop.Content as ScriptProgram).SetInstructions( new InstructionSetOperational() ,
                                                                                    new InstructionMoveToPositionV5(double.MinValue, double.MaxValue, false, false),
                                                                                    new InstructionMoveToPositionV5(double.MaxValue, double.MaxValue, false, false),
                                                                                    new InstructionGoToLine(2, null)  );
        }

        private void OnUserControlInitialized(object sender, EventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // A stored true shows the box closed, and false shows it opened.
                this.collapsibleBoxCustomProgram.Mode = App.Settings.CustomProgram ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
                this.collapsibleBoxSlowLoop.Mode = App.Settings.SlowLoop ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
                this.collapsibleBoxFastLoop.Mode = App.Settings.FastLoop ? CollapsibleBoxMode.Closed : CollapsibleBoxMode.Opened;
            }
        }

        /// <summary>
        /// Stores the new mode for whichever box raised the event, then clears that box's list
        /// selection.
        /// </summary>
        private void OnCollapsibleBoxCollapseChanged(object sender, EventArgs e)
        {
            if (sender == this.collapsibleBoxCustomProgram)
            {
                App.Settings.CustomProgram = this.collapsibleBoxCustomProgram.Mode == CollapsibleBoxMode.Closed;
            }
            else if (sender == this.collapsibleBoxSlowLoop)
            {
                App.Settings.SlowLoop = this.collapsibleBoxSlowLoop.Mode == CollapsibleBoxMode.Closed;
            }
            else if (sender == this.collapsibleBoxFastLoop)
            {
                App.Settings.FastLoop = this.collapsibleBoxFastLoop.Mode == CollapsibleBoxMode.Closed;
            }
            ((sender as CollapsibleBox).Content as ScriptProgram).listBox.SelectedItem = null;
        }

        public void StartProgram(ScriptProgram program, ScriptEntry[] entries)
        {
            // Stopping first clears the running marks of any earlier run before the new one is set
            // up.
            this.StopProgram();
            (this.program = program).IsRunning = true;
            (this.entries = entries)[this.active = 0].IsRunning = true;
            // Every instruction is initialized before the first task is enqueued, including those
            // reached later only by jumps.
            Array.ForEach(entries, (i) => i.Instruction.Initialize() );
            (this.task = new BksTaskExecuteInstruction(this.FindLogicalParent<TargetOperation>().Item, entries[this.active].Instruction)).Enqueue();

            // The script bar button stays active for the whole run, and StopProgram switches it
            // off.
            this.FindLogicalParent<CenterPanel>().barButtonScript.IsActive = true;
        }

        public void StopProgram()
        {
            if (this.program != null)
            {
                this.program.IsRunning = false;
            }
            if (this.entries != null)
            {
                Array.ForEach(this.entries, (i) => i.IsRunning = false );
            }
            // Runs even when nothing was started, so it also resets the button after a module
            // change.
            this.FindLogicalParent<CenterPanel>().barButtonScript.IsActive = false;
        }

        /// <summary>
        /// Polled repeatedly. A finished, complete step advances to the next entry. A finished step
        /// with a delay is re-enqueued once its time is reached. Any state from Canceled upward
        /// (Canceled or Failed) ends the program, which relies on the enum's order.
        /// </summary>
        public void CheckProgram()
        {
            // Does nothing once StopProgram has cleared IsRunning, even though task still refers
            // to the last task.
            if (this.program != null && this.program.IsRunning && this.task != null)
            {
                if (this.task.State == InteractionTaskState.Finished)
                {
                    // Complete means the instruction's time is MaxValue, because its last
                    // ExecuteCustom left the delay at 0.
                    if (this.task.Instruction.IsComplete)
                    {
                        this.entries[this.active].IsRunning = false;
                        // GoToLine numbers are 1-based. The jump is taken only while the
                        // instruction has not expired and does not point at itself; otherwise
                        // execution falls through to the next entry. Example: in the slow loop,
                        // GoToLine(2) at index 3 sets active to 1, the first move, so
                        // SetOperational at index 0 runs only once.
                        if ((this.entries[this.active].Instruction is InstructionGoToLine goToLine) && (!goToLine.HasExpired) && (this.active != (goToLine.Number-1)))
                        {
                            this.active = (int)goToLine.Number - 1;
                        }
                        else
                        {
                            this.active++;
                        }
                        // Running past the last entry ends the program, and so does a jump target
                        // at or beyond the end.
                        if (this.active < this.entries.Length)
                        {
                            this.entries[this.active].IsRunning = true;
                            (this.task = new BksTaskExecuteInstruction(this.FindLogicalParent<TargetOperation>().Item, this.entries[this.active].Instruction)).Enqueue();
                        }
                        else
                        {
                            this.StopProgram();
                        }
                    }
                    else if (this.task.Instruction.IsReady)
                    {
                        // The same task is enqueued again with the same instruction, so
                        // ExecuteCustom runs once more. Until the instruction is ready, each poll
                        // does nothing.
                        this.task.Enqueue();
                    }
                }
                else if (this.task.State >= InteractionTaskState.Canceled)
                {
                    this.StopProgram();
                }
            }
        }
    }
}
