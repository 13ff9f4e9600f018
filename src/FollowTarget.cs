/*
 * Keeps the camera at its starting offset and rotation relative to the player, and publishes its
 * angles into GameManager.gData every frame.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour
{
    public static FollowTarget cameraInfo;
    public Quaternion myRotation { get { return transform.rotation; } }

    private Transform m_trTarget;
    private Vector3 m_vOffset;
    private Quaternion m_qStartRotation;
    private float m_fStartYaw;

    void Awake()
    {
        FollowTarget.cameraInfo = this;
        m_trTarget = GameObject.Find("Player").transform;
        m_vOffset = transform.position - m_trTarget.position;
        m_qStartRotation = transform.rotation;
        m_fStartYaw = m_trTarget.eulerAngles.y;
    }

    // After the player's Update, so the camera sees this frame's move.
    void LateUpdate()
    {
        Quaternion turn = Quaternion.identity;
        if (GameManager.gData.isFollowCam)
        {
            // Only the player's yaw change since Awake turns the rig: a turn from 0 to 90 degrees
            // swings the offset (0, 20, -30) to (-30, 20, 0).
            turn = Quaternion.Euler(0f, m_trTarget.eulerAngles.y - m_fStartYaw, 0f);
        }
        transform.position = m_trTarget.position + turn * m_vOffset;
        transform.rotation = turn * m_qStartRotation;
        GameManager.gData.m_vCameraAngle = transform.eulerAngles;
    }
}
