/*
 * Fits a sprite's pixel rect, scaled by scale, inside a maximum width and height while keeping its
 * aspect ratio. Sprites already inside the bounds are not enlarged.
 */
using UnityEngine;

namespace WelreRex
{

    public static class SpriteExtensions
    {
        public static Vector2 GetRatioSizeByMax(this Sprite sprite, float maxWidth, float maxHeight,float scale = 1.0f)
        {
            var rect = sprite.rect;
            float width = rect.width * scale;
            float height = rect.height * scale;

            // 宽大于高
            if (width >= height)
            {
                // 宽度超过
                if (width > maxWidth)
                {
                    // The longer side is clamped first, then the other side is checked again,
                    // because shrinking one side can still leave the other too large. For example,
                    // 400x300 with max 200x100 first becomes 200x150, then 133.3x100.
                    height *= maxWidth / width;

                    width = maxWidth;
                }

                // 高度超过
                if (height > maxHeight)
                {
                    width *= maxHeight / height;
                    height = maxHeight;
                }
            }
            else // 高大于宽
            {
                // 高度超过
                if (height > maxHeight)
                {
                    width *= maxHeight / height;
                    height = maxHeight;
                }

                // 宽度超过
                if (width > maxWidth)
                {
                    height *= maxWidth / width;
                    width = maxWidth;
                }
            }

            return new Vector2(width, height);
        }
    }

}
