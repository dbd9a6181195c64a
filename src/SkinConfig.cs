/// <summary>
/// image names a sprite in the SkinsUI atlas, as used by BoxConfig.GetSprite.
/// </summary>
public class SkinConfig
{
    public int id;
    public string image;
}
