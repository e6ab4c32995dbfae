/*
 * Turns a UI object after movement each frame, either toward world X or toward a target on the
 * horizontal plane.
 */
using UnityEngine;

public class FaceTargetUI : MonoBehaviour
{
    public enum FaceMode
    {
        FaceObject,
        FaceAxisX
    }

    public Transform target;
    public FaceMode mode;

    void LateUpdate()
    {
        if (mode == FaceMode.FaceAxisX)
        {
            Vector3 dirX = Vector3.right; // Oriente directement selon l'axe X
            transform.rotation = Quaternion.LookRotation(dirX);
        }
        else if (mode == FaceMode.FaceObject && target != null)
        {
            Vector3 dir = (target.position - transform.position).normalized;
            // Dropping Y keeps the object upright. A target almost straight above or below leaves
            // too little direction, and the last rotation is kept.
            dir.y = 0;
            if (dir.sqrMagnitude > 0.01f)
                transform.rotation = Quaternion.LookRotation(dir);
        }
    }
}
