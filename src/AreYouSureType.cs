/// <summary>
/// Lists three choices: restart from checkpoint, restart stage, or quit to title.
/// </summary>
public enum AreYouSureType {
	RestartFromCheckpoint,
	RestartStage,
	QuitToTitle
}
