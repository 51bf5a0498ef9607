/// <summary>
/// Names three save slot file kinds: NewGame, Continue and NewGamePlus, numbered zero upward.
/// </summary>
public enum SaveSlotFileType 
{ 
    NewGame, 
    Continue, 
    NewGamePlus  
}
