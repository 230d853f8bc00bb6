/*
 * Keeps an orthographic camera following a player at its starting offset and applies timed
 * rotation and zoom changes. Init loads a cycle of behaviour codes. Each Change call then picks
 * the next code and starts a zoom (1), a rotation (2) or nothing (0). SetRotate and SetZoom only
 * record the start, the target and the duration, and LateUpdate interpolates them every frame.
 * LateUpdate also raises isRotating and isZooming, which stop new requests from restarting a
 * transition in progress.
 */
using UnityEngine;
using DG.Tweening;

public class CameraFollow : MonoBehaviour
{

    public static CameraFollow instance;

    public PlayerController target;

    public float[] zoomSizes;

    private bool isRotating = false;
    private bool isZooming = false;



    private Vector3 offset;
    private Vector3 velocity;

    private float currRotate;
    private float newRotate;

    private float zoomVel;

    private float currZoom;
    private float nextZoom;
    private bool isZoomOut;

    private int[] cameraBehaviour;
    private int cameraBehaviourCount;

    private Camera cam;

    private float totalTimeRotate;
    private float elapsedTimeRotate;

    private float totalTimeZoom;
    private float elapsedTimeZoom;

    void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
        nextZoom = cam.orthographicSize;
        currZoom = nextZoom;
        newRotate = 0;

        totalTimeRotate = 0;
        elapsedTimeRotate = 0;

        totalTimeZoom = 1;
        elapsedTimeZoom = 0;
        isZoomOut = false;
    }

    // Use this for initialization
    void Start()
    {
        offset = transform.position - target.transform.position;

        cam.transparencySortMode = TransparencySortMode.Orthographic;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        Vector3 moveFrom = transform.position;
        Vector3 moveTo = target.transform.position + offset;

        // Using Time.deltaTime as the smoothing time keeps the camera's lag to roughly one frame.
        transform.position = Vector3.SmoothDamp(moveFrom, moveTo, ref velocity, Time.deltaTime);

        // Rotations whose remaining difference is under 2 degrees are skipped; elapsed time
        // advances before the lerp, and Lerp clamps t at 1.
        if (elapsedTimeRotate < totalTimeRotate && Mathf.Abs(currRotate - newRotate) > 2)
        {
            isRotating = true;
            elapsedTimeRotate += Time.deltaTime;
            float curr = Mathf.Lerp(currRotate, newRotate, elapsedTimeRotate / totalTimeRotate);
            transform.SetRotation2D(curr);
        }
        else
            isRotating = false;

        if (elapsedTimeZoom < totalTimeZoom && Mathf.Abs(currZoom - nextZoom) > 0.1)
        {

            isZooming = true;
            float curr = Mathf.Lerp(currZoom, nextZoom, elapsedTimeZoom / totalTimeZoom);
            cam.orthographicSize = curr;
            elapsedTimeZoom += Time.deltaTime;
        }
        else
            isZooming = false;
    }

    public void Init()
    {
        cameraBehaviourCount = 0;
        cameraBehaviour = GameUIManager.GameConfig.cameraBehaviour;
        // The default cycle is nothing, then zoom, then rotate.
        if (cameraBehaviour == null)
            cameraBehaviour = new int[3] { 0, 1, 2 };
    }

    public void Change(float time, float value)
    {
        // Init must run first. Example with the default cycle: calls 1 to 4 do nothing, zoom,
        // rotate, then nothing again.
        switch (cameraBehaviour[cameraBehaviourCount % cameraBehaviour.Length])
        {
            case 0:
                break;
            case 1:
                SetZoom(time);
                break;
            case 2:
                SetRotate(value, time);
                break;
        }
        cameraBehaviourCount++;
    }


    public void SetRotate(float rotate, float time = 1)
    {
        if (!isRotating || rotate == -1)
        {
            currRotate = transform.GetRotation2D();
            // -1 means reset to 0 and bypasses the in-progress check. Other values are relative,
            // e.g. at 30 degrees a value of 90 targets 120.
            newRotate = rotate == -1 ? 0 : rotate + currRotate;

            elapsedTimeRotate = 0;
            totalTimeRotate = time;
        }
    }

    public void SetZoom(float time = 2, bool isReset = false)
    {
        if (!isZooming || isReset)
        {
            currZoom = cam.orthographicSize;
            // Zoom alternates: back to zoomSizes[0], then out to a random entry from index 1 up
            // (Range's int maximum is exclusive), so zoomSizes needs at least two entries.
            if (isReset || isZoomOut)
            {
                nextZoom = zoomSizes[0];
                isZoomOut = false;
            }
            else
            {
                nextZoom = zoomSizes[Random.Range(1, zoomSizes.Length)];
                isZoomOut = true;
            }


            elapsedTimeZoom = 0;
            totalTimeZoom = time;
        }

    }
}
