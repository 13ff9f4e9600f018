/*
 * Publishes a world-space height lookup through the static get_MyHeight, bound to whichever
 * terrain woke last.
 */
using UnityEngine;

public class TerrainManager : MonoBehaviour
{
    public delegate float dlg_GetMyHeight(Vector3 pos);
    public static dlg_GetMyHeight get_MyHeight;

    private Terrain m_Terrain;

    void Awake()
    {
        m_Terrain = GetComponent<Terrain>();
        TerrainManager.get_MyHeight = new dlg_GetMyHeight(Get_MyHeight);
    }

    // SampleHeight is relative to the terrain object.
    private float Get_MyHeight(Vector3 pos)
    {
        // A sampled height of 3 on a terrain at y 2 gives 5.
        return m_Terrain.SampleHeight(pos) + transform.position.y;
    }
}
