/// <summary>
/// Splash sizes; the declared order is not size order, since Tiny comes after Medium.
/// </summary>
public enum SplashSize
{
    Small,
    Medium,
    Tiny,
    Large,
    Huge
}
