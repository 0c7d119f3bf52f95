using UnityEngine;

public static class MyUtils
{
    // Shuffles the array in place (Fisher-Yates).
    public static void shuffleArray(float[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            float swap = array[i];
            array[i] = array[j];
            array[j] = swap;
        }
    }

    // The name of the collider tapped in this frame, else null.
    public static string tappedName()
    {
        if (!Input.GetMouseButtonDown(0))
            return null;
        Vector3 wp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Collider2D hit = Physics2D.OverlapPoint(new Vector2(wp.x, wp.y));
        return hit == null ? null : hit.gameObject.name;
    }
}
