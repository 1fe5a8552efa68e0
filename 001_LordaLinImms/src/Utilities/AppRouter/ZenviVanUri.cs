namespace LordaLin.Imms.Utilities.AppRouter;

/// <summary>The app's own URI scheme: links such as zenvivan://… open screens in the app.</summary>
public static class ZenviVanUri
{
    public const string Scheme = "zenvivan";
}
