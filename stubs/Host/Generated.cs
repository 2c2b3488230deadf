// Stand-in for the members Godot's source generator adds to the scripts: signal and method names,
// and the events behind [Signal] delegates.
using Godot;

public partial class UpdateManager
{
	public new class SignalName : Node.SignalName
	{
		public static readonly StringName StatusChanged = "StatusChanged";
		public static readonly StringName Progress = "Progress";
		public static readonly StringName PackStarted = "PackStarted";
		public static readonly StringName PackFinished = "PackFinished";
		public static readonly StringName SyncFinished = "SyncFinished";
	}

	/// <summary>
	/// A plain event here, whereas Godot's generated event adds and removes handlers by connecting
	/// them to the signal.
	/// </summary>
	public event StatusChangedEventHandler StatusChanged;
	public event ProgressEventHandler Progress;
	public event PackStartedEventHandler PackStarted;
	public event PackFinishedEventHandler PackFinished;
	public event SyncFinishedEventHandler SyncFinished;
}

public partial class CaseScene
{
	public new class SignalName : Node2D.SignalName
	{
		public static readonly StringName CaseFinished = "CaseFinished";
	}

	public new class MethodName : Node2D.MethodName
	{
		public static readonly StringName _DeferredFillCase = "_DeferredFillCase";
	}

	public event CaseFinishedEventHandler CaseFinished;
}
