/// <summary>
/// Plain data for one animator parameter change: the variable's name, the value to reach and how
/// long the change takes.
/// </summary>
public struct ChangeAnimatorVariableData
{
    public string AnimatorVariable;
    public float TargetValue;
    public float ChangeDuration;
    
    public ChangeAnimatorVariableData(string animatorVariable, float targetValue, float changeDuration)
    {
        AnimatorVariable = animatorVariable;
        TargetValue = targetValue;
        ChangeDuration = changeDuration;
    }
}
