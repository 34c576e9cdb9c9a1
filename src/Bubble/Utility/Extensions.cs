/*
 * Static extension helpers for 2D vectors, lists and tilemaps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Bubble.Utility
{
    public static class Extensions
    {
        /// <summary>
        /// 逆时针旋转（角度）
        /// </summary>
        public static Vector2 Rotate(this Vector2 v, float degrees)
        {
            // Rotating (1, 0) by 90 gives (0, 1); negative degrees turn clockwise.
            var rad = degrees * Mathf.Deg2Rad;
            var cos = Mathf.Cos(rad);
            var sin = Mathf.Sin(rad);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }

        /// <summary>
        /// 用count个value填充列表
        /// </summary>
        public static void Initialize<T>(this List<T> list, int count, T value = default)
        {
            // Clearing first leaves exactly count entries; a reference-type value puts the same
            // object in every slot.
            list.Clear();
            for (var i = 0; i < count; i++)
            {
                list.Add(value);
            }
        }

        /// <summary>
        /// 有瓦片的格子
        /// </summary>
        public static IEnumerable<Vector2Int> GetTilesPos(this Tilemap tilemap)
        {
            // Scans every cell of cellBounds and keeps those holding a tile, dropping z, so the
            // cost grows with the bounds rather than with the tile count.
            foreach (var pos in tilemap.cellBounds.allPositionsWithin)
            {
                if (tilemap.HasTile(pos))
                {
                    yield return new Vector2Int(pos.x, pos.y);
                }
            }
        }

        public static Vector2 Abs(this Vector2 v)
        {
            return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
        }
    }
}
