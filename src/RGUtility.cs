using System.Collections.Generic;
using NORDEVEX;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Shared helpers: random picks, grid directions, hierarchy and colour helpers. Most are extension
/// methods, so they read both as RGUtility.X(value) and as value.X().
/// </summary>
public static class RGUtility
{
    /// <summary>
    /// Up, right, down, left.
    /// </summary>
    public static readonly Vector2Int[] Directions4 =
    {
        new Vector2Int(0, 1),
        new Vector2Int(1, 0),
        new Vector2Int(0, -1),
        new Vector2Int(-1, 0)
    };

    /// <summary>
    /// The four diagonal neighbours.
    /// </summary>
    public static readonly Vector2Int[] Directions4Diagonal =
    {
        new Vector2Int(1, 1),
        new Vector2Int(1, -1),
        new Vector2Int(-1, -1),
        new Vector2Int(-1, 1)
    };

    /// <summary>
    /// A random element from the engine's global generator; default when the list is empty.
    /// </summary>
    public static T Pick<T>(this IList<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default;
        }
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// A random element from the given stream; default when the list is empty.
    /// </summary>
    public static T Pick<T>(this IList<T> list, URandom random)
    {
        if (list == null || list.Count == 0)
        {
            return default;
        }
        return list[random.Next(0, list.Count - 1)];
    }

    /// <summary>
    /// Up to count distinct elements (fewer when the list is shorter), in random order.
    /// </summary>
    public static List<T> Pick<T>(this IList<T> list, int count, URandom random)
    {
        var shuffled = ShuffleList(random, list);
        if (count < shuffled.Count)
        {
            shuffled.RemoveRange(System.Math.Max(0, count), shuffled.Count - System.Math.Max(0, count));
        }
        return shuffled;
    }

    /// <summary>
    /// Same as Pick with a count: up to count distinct elements in random order.
    /// </summary>
    public static List<T> RandomTake<T>(this IList<T> list, int count, URandom random)
    {
        return Pick(list, count, random);
    }

    /// <summary>
    /// Same as Pick with a count, with the stream first.
    /// </summary>
    public static List<T> RandomPick<T>(URandom random, IList<T> list, int count)
    {
        return Pick(list, count, random);
    }

    /// <summary>
    /// A shuffled copy (Fisher-Yates); the given list is left as it is.
    /// </summary>
    public static List<T> ShuffleList<T>(URandom random, IList<T> list)
    {
        var result = list == null ? new List<T>() : new List<T>(list);
        for (int i = result.Count - 1; i > 0; i--)
        {
            int j = random.Next(0, i);
            (result[i], result[j]) = (result[j], result[i]);
        }
        return result;
    }

    /// <summary>
    /// Every cell of the rectangle (x..x+width-1, y..y+height-1) once, in random order.
    /// </summary>
    public static IEnumerable<Vector2Int> RandomIterate(int x, int y, int width, int height, URandom random)
    {
        var cells = new List<Vector2Int>(System.Math.Max(0, width * height));
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                cells.Add(new Vector2Int(x + i, y + j));
            }
        }
        return ShuffleList(random, cells);
    }

    /// <summary>
    /// True with the given chance (0..1), from the engine's global generator.
    /// </summary>
    public static bool Chancef(float chance)
    {
        if (chance <= 0f)
        {
            return false;
        }
        if (chance >= 1f)
        {
            return true;
        }
        return Random.Range(0f, 1f) < chance;
    }

    /// <summary>
    /// A point on the horizontal plane around center, at a random angle and at a distance between
    /// minDistance and radius; the height stays center's.
    /// </summary>
    public static Vector3 RandomPositionNearby(Vector3 center, float radius, float minDistance = 0f)
    {
        float angle = Random.Range(0f, Mathf.PI * 2f);
        float low = Mathf.Min(minDistance, radius);
        float distance = Random.Range(low, radius);
        return new Vector3(center.x + Mathf.Cos(angle) * distance, center.y, center.z + Mathf.Sin(angle) * distance);
    }

    /// <summary>
    /// One power-up per stat, in order of first appearance, each with the values of that stat
    /// summed. The given power-ups are not changed.
    /// </summary>
    public static List<Powerup> MergePowerUps(this List<Powerup> powerUps)
    {
        var merged = new List<Powerup>();
        var indexByStat = new Dictionary<PowerUpStatID, int>();
        foreach (var powerup in powerUps)
        {
            if (indexByStat.TryGetValue(powerup.powerupStatID, out int index))
            {
                merged[index] = new Powerup { powerupStatID = powerup.powerupStatID, value = merged[index].value + powerup.value };
                continue;
            }
            indexByStat.Add(powerup.powerupStatID, merged.Count);
            merged.Add(new Powerup { powerupStatID = powerup.powerupStatID, value = powerup.value });
        }
        return merged;
    }

    /// <summary>
    /// One item power-up per item stat, in order of first appearance, each with the values of that
    /// stat summed. The given power-ups are not changed.
    /// </summary>
    public static List<ItemPowerUp> MergePowerUps(this List<ItemPowerUp> powerUps)
    {
        var merged = new List<ItemPowerUp>();
        var indexByStat = new Dictionary<ItemStatID, int>();
        foreach (var powerup in powerUps)
        {
            if (indexByStat.TryGetValue(powerup.itemStatID, out int index))
            {
                merged[index] = new ItemPowerUp { itemStatID = powerup.itemStatID, value = merged[index].value + powerup.value };
                continue;
            }
            indexByStat.Add(powerup.itemStatID, merged.Count);
            merged.Add(new ItemPowerUp { itemStatID = powerup.itemStatID, value = powerup.value });
        }
        return merged;
    }

    /// <summary>
    /// The colour as RRGGBB hex digits (no '#', no alpha), as rich-text colour tags take it.
    /// </summary>
    public static string ColorToHex(this Color color)
    {
        int r = Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255f);
        int g = Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255f);
        int b = Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255f);
        return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
    }

    /// <summary>
    /// Removes every child. With destroyIt the children are destroyed (at the end of the frame, as
    /// Destroy does); without, they are detached and deactivated but kept.
    /// </summary>
    public static void ClearChildren(this Transform transform, bool destroyIt = true)
    {
        if (transform == null)
        {
            return;
        }
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            var child = transform.GetChild(i);
            if (destroyIt)
            {
                Object.Destroy(child.gameObject);
            }
            else
            {
                child.gameObject.SetActive(false);
                child.SetParent(null, false);
            }
        }
    }

    /// <summary>
    /// Sets the layer of this object only.
    /// </summary>
    public static void SetLayer(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
    }

    /// <summary>
    /// Sets the layer of the object and of everything under it.
    /// </summary>
    public static void SetLayerRecursively(GameObject gameObject, int layer)
    {
        if (gameObject == null)
        {
            return;
        }
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    /// <summary>
    /// The first descendant with the given name, searched level by level; null when none.
    /// </summary>
    public static Transform FindDeepChild(this Transform parent, string name)
    {
        var queue = new Queue<Transform>();
        queue.Enqueue(parent);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            for (int i = 0; i < current.childCount; i++)
            {
                var child = current.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                queue.Enqueue(child);
            }
        }
        return null;
    }

    /// <summary>
    /// The vector with its height set to 0.
    /// </summary>
    public static Vector3 ToPinnedY(this Vector3 vector)
    {
        return new Vector3(vector.x, 0f, vector.z);
    }

    /// <summary>
    /// The vector with its height set to 0.
    /// </summary>
    public static float3 ToPinnedY(this float3 vector)
    {
        return new float3(vector.x, 0f, vector.z);
    }

    /// <summary>
    /// The vector with its height set to 0.
    /// </summary>
    public static float3 toPinnedY(this float3 vector)
    {
        return new float3(vector.x, 0f, vector.z);
    }

    /// <summary>
    /// Each component rounded to the nearest int.
    /// </summary>
    public static Vector3Int ToRounded(this Vector3 vector)
    {
        return new Vector3Int(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y), Mathf.RoundToInt(vector.z));
    }

    /// <summary>
    /// Each component floored to an int.
    /// </summary>
    public static Vector2Int ToFlooredVector2Int(this Vector2 vector)
    {
        return new Vector2Int(Mathf.FloorToInt(vector.x), Mathf.FloorToInt(vector.y));
    }
}
