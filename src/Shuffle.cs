/*
 * Returns a randomly reordered copy of a list, leaving the caller's list in its original order.
 */
using System.Collections.Generic;
using UnityEngine;
 
public static class Shuffle
{
    /// <summary>
    /// Returns a shuffled list
    /// </summary>
    public static List<T> ShuffleList<T>(List<T> original)
    {
        List<T> shuffled = new List<T>(original);
        
        for (int i = 0; i < shuffled.Count; ++i)
        {
            // Unity's integer Range excludes its maximum, so slot i swaps with a random slot from
            // i to the last, possibly itself.
            int randomIndex = Random.Range(i, shuffled.Count);
            
            T temp = shuffled[i];
            
            shuffled[i] = shuffled[randomIndex];
            shuffled[randomIndex] = temp;
        }
        
        return shuffled;
    }
}
