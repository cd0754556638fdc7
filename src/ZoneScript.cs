/*
 * Holds zone data set in the inspector: a full flag, an id and a limit that defaults to 1.
 */
using UnityEngine;

public class ZoneScript : MonoBehaviour {

    public bool full;
    public int id;
    public int limit = 1;
}
