using UnityEngine;

/// <summary>
/// On the main camera: stands behind and above the loco, turned to the view angle of the start spot.
/// </summary>
public class FollowScript : MonoBehaviour
{
    private const float DISTANCE = 20f;
    private const float HEIGHT = 8f;
    private float viewAngle;

    public void SetAngle(float angle)
    {
        viewAngle = angle;
    }

    void LateUpdate()
    {
        if (Global.DoNotRun)
        {
            return;
        }
        Quaternion view = Quaternion.AngleAxis(viewAngle, Vector3.up);
        transform.position = Global.Engine.loco.transform.position + view * new Vector3(0f, HEIGHT, -DISTANCE);
        transform.rotation = view;
    }
}
