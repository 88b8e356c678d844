/*
 * Animates a page turn by rotating each mesh vertex about the mesh's leftmost x through t times
 * 180 degrees, lifting it in y. TurnPage and TurnPageReverse set t and a direction. Update then
 * moves t by elapsed time over one second and rebuilds the mesh; at the end it stops and raises
 * the matching finish event with the page object.
 */
using UnityEngine;

// Turns its page over its left edge: t = 0 lies flat, t = 1 has turned it by 180 degrees.
public class PageCurl : MonoBehaviour
{
    public delegate void PageTurnHandler(GameObject _Page);

    private const float TurnDuration = 1.0f;

    public float t;

    public event PageTurnHandler FinishPageTurn;
    public event PageTurnHandler FinishPageTurnReverse;

    private float m_Direction;
    private Mesh m_Mesh;
    private Vector3[] m_FlatVertices;
    private float m_LeftX;
    private float m_BuiltT;

    public void TurnPage()
    {
        t = 0.0f;
        m_Direction = 1.0f;
    }

    public void TurnPageReverse()
    {
        t = 1.0f;
        m_Direction = -1.0f;
    }

    void Update()
    {
        if (m_Direction == 0.0f)
        {
            // t set from outside (Controller lays a turned page flat again) shows on the next frame.
            if (t != m_BuiltT)
            {
                RebuildMesh(t);
            }
            return;
        }

        // Clamp01 lands t exactly on 1 or 0, so the end tests below fire. At 1/30 s a frame t
        // grows by about 0.033, so a turn finishes after 30 frames.
        t = Mathf.Clamp01(t + m_Direction * Time.deltaTime / TurnDuration);
        RebuildMesh(t);

        if (m_Direction > 0.0f && t >= 1.0f)
        {
            m_Direction = 0.0f;
            if (FinishPageTurn != null)
            {
                FinishPageTurn(gameObject);
            }
        }
        else if (m_Direction < 0.0f && t <= 0.0f)
        {
            m_Direction = 0.0f;
            if (FinishPageTurnReverse != null)
            {
                FinishPageTurnReverse(gameObject);
            }
        }
    }

    public void RebuildMesh(float _T)
    {
        if (m_FlatVertices == null)
        {
            // The first call copies the flat vertices and the leftmost x. Every rebuild starts
            // from that copy, never from the bent mesh.
            m_Mesh = GetComponent<MeshFilter>().mesh;
            m_FlatVertices = m_Mesh.vertices;
            m_LeftX = float.MaxValue;
            foreach (Vector3 vertex in m_FlatVertices)
            {
                m_LeftX = Mathf.Min(m_LeftX, vertex.x);
            }
        }

        float angle = _T * Mathf.PI;
        float cos = Mathf.Cos(angle);
        float sin = Mathf.Sin(angle);
        Vector3[] vertices = new Vector3[m_FlatVertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 vertex = m_FlatVertices[i];
            float distance = vertex.x - m_LeftX;
            // A vertex 19.2 right of the edge, at t = 0.5, gives cos 0 and sin 1: x = left and y +
            // 19.2, standing upright. At t = 1 it lies at left - 19.2, flipped.
            vertices[i] = new Vector3(m_LeftX + distance * cos, vertex.y + distance * sin, vertex.z);
        }

        m_Mesh.vertices = vertices;
        m_Mesh.RecalculateNormals();
        m_BuiltT = _T;
    }
}
