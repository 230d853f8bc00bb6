/*
 * Extension methods on Transform for reading and setting position, scale and rotation one
 * component at a time. Each single-axis setter reads the vector, changes one axis and writes it
 * back, because Unity's vector properties return copies. The 2D rotation pair works only on the z
 * angle and reports it between -180 and 180.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static Vector3 GetPosition(this Transform tf) { return tf.position; }
    public static float GetPosX(this Transform tf) { return tf.position.x; }
    public static float GetPosY(this Transform tf) { return tf.position.y; }
    public static float GetLocalPosY(this Transform tf) { return tf.localPosition.y; }

    /// <summary>
    /// Space.World writes position; any other value writes localPosition.
    /// </summary>
    public static void SetPosition(this Transform tf, Vector3 pos, Space space = Space.World)

    {
        if (space == Space.World)
        {
            tf.position = pos;
        }
        else
        {
            tf.localPosition = pos;
        }
    }

    /// <summary>
    /// All three world coordinates are replaced, so leaving out z moves the transform to z = 0.
    /// </summary>
    public static void SetPosition(this Transform tf, float x, float y, float z = 0)
    {
        Vector3 pos = tf.position; pos.x = x; pos.y = y; pos.z = z; tf.position = pos;
    }
    public static void SetX(this Transform tf, float x)
    {
        Vector3 p = tf.position; p.x = x; tf.position = p;
    }
    public static void SetY(this Transform tf, float y)
    {
        Vector3 p = tf.position; p.y = y; tf.position = p;
    }
    public static void SetLocalPosition(this Transform tf, Vector3 pos) { tf.localPosition = pos; }

    public static void SetLocalY(this Transform tf, float y)
    {
        Vector3 p = tf.localPosition; p.y = y; tf.localPosition = p;
    }

    public static void SetLocalZ(this Transform tf, float z)
    {
        Vector3 p = tf.localPosition; p.z = z; tf.localPosition = p;
    }

    public static Vector3 GetScale(this Transform tf) { return tf.localScale; }

    /// <summary>
    /// Gets the local scale of the transform
    /// </summary>
    public static float GetScaleX(this Transform tf) { return tf.localScale.x; }

    /// <summary>
    /// Gets the local scale of the transform
    /// </summary>
    public static float GetScaleY(this Transform tf) { return tf.localScale.y; }

    /// <summary>
    /// Set local scale of the transform, per X, Y, Z
    /// </summary>
    public static void SetScale(this Transform tf, float scale) { tf.localScale = Vector3.one * scale; }
    public static void SetScale(this Transform tf, Vector3 scale) { tf.localScale = scale; }

    /// <summary>
    /// Set local scale.x of the transform
    /// </summary>
    public static void SetScaleX(this Transform tf, float x)
    {
        Vector3 p = tf.localScale; p.x = x;
        tf.localScale = p;
    }
    public static void SetScaleY(this Transform tf, float y)
    {
        Vector3 p = tf.localScale; p.y = y;
        tf.localScale = p;
    }
    /// <summary>
    /// The z scale is set to 1, whatever it was.
    /// </summary>
    public static void SetScale(this Transform tf, float x, float y)
    {
        tf.localScale = new Vector3(x, y, 1f);
    }

    #region Rotation-3D
    /// <summary>
    /// World rotation as Euler angles, each from 0 up to 360.
    /// </summary>
    public static Vector3 GetRotation(this Transform tf) { return tf.rotation.eulerAngles; }

    /// <summary>
    /// Space.World sets rotation; any other value sets localRotation.
    /// </summary>
    public static void SetRotation(this Transform tf, Vector3 rot, Space space = Space.World)
    {
        if (space == Space.World)
        {
            tf.rotation = Quaternion.Euler(rot);
        }
        else
        {
            tf.localRotation = Quaternion.Euler(rot);
        }
    }
    #endregion

    #region Rotation-2D(only z)
    public static float GetRotation2D(this Transform tf, Space space = Space.World)
    {
        float result = 0f;
        if (space == Space.World)
        {
            result = tf.rotation.eulerAngles.z;
        }
        else
        {
            result = tf.localRotation.eulerAngles.z;
        }
        // eulerAngles runs from 0 to 360, so angles from 180 up are shifted down: 315 becomes -45,
        // matching the signed angles given to SetRotation2D.
        if (result >= 180)
        {
            result -= 360;
        }

        return result;
    }

    public static void SetRotation2D(this Transform tf, float rot, Space space = Space.World)
    {
        // The rotation is replaced by a pure z turn, so any x or y tilt is lost.
        if (space == Space.World)
        {
            tf.rotation = Quaternion.Euler(Vector3.forward * rot);
        }
        else
        {
            tf.localRotation = Quaternion.Euler(Vector3.forward * rot);
        }
    }
    #endregion
}
