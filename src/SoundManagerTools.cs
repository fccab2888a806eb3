using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static functions
/// </summary>
public static class SoundManagerTools
{
    /// <summary>
    /// Static random
    /// </summary>
    private static readonly System.Random random = new System.Random();

    /// <summary>
    /// Shuffles a list
    /// </summary>
    /// <typeparam name="T">The type</typeparam>
    /// <param name="theList">Your List</param>
    public static void Shuffle<T>(ref List<T> theList)
    {
        var n = theList.Count;
        while (n > 1)
        {
            n--;
            // k is drawn from 0 to n inclusive, so an item may stay where it is. With 4 items, n
            // runs 3, 2, 1.
            var k = random.Next(n + 1);
            var value = theList[k];
            theList[k] = theList[n];
            theList[n] = value;
        }
    }

    /// <summary>
    /// Makes a sound source 2D
    /// </summary>
    /// <param name="theAudioSource">Your sound source</param>
    public static void make2D(ref AudioSource theAudioSource)
    {
        // panLevel 0 gives full 2D playback, ignoring the listener's position.
        theAudioSource.panLevel = 0;
    }

    /// <summary>
    /// Makes a sound source 3D
    /// </summary>
    /// <param name="theAudioSource">Your sound source</param>
    public static void make3D(ref AudioSource theAudioSource)
    {
        // panLevel 1 gives full 3D playback from the source position.
        theAudioSource.panLevel = 1;
    }
}
