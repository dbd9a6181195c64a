/*
 * One key-box reward, a skin or a diamond count; a skin's sprite comes from the SkinsUI atlas by
 * image name, any other reward uses one diamond sprite from the UI atlas.
 */
using UnityEngine;
using UnityEngine.U2D;

public class BoxConfig
{
    public ItemType type;
    public int count;
    public SkinConfig skinConfig;

    public Sprite GetSprite()
    {
        if (type == ItemType.SKIN)
        {
            return Resources.Load<SpriteAtlas>("SkinsUI").GetSprite(skinConfig.image);
        }
        return Resources.Load<SpriteAtlas>("UI").GetSprite("diamond_2");
    }
}
