using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraViewportSizer : MonoBehaviour
{
    [SerializeField]
    Camera m_camera;

    void Start()
    {
        StartCoroutine(AdjustRoutine());
    }

    private IEnumerator AdjustRoutine()
    {
        yield return null;
        m_camera.ResetAspect(); // this will prevent the wierd timing-scaledissues with the panel. 
        yield return null;
        AdjustCameraViewportWidth();
    }

    void AdjustCameraViewportWidth()
    {
        if (m_camera == null)
        {
            LogIt.Error(typeof(CameraViewportSizer).Name, "null camera");
            return;
        }

        float aspect = m_camera.aspect;

        float screenAspect = (float) Screen.width / (float) Screen.height;
        if (Mathf.Abs(aspect - screenAspect) > 0.0001f)
        {
            LogIt.Warn(typeof (CameraViewportSizer).Name, "Camera aspect is not as expected! camera: " + aspect + ", screen: " + screenAspect);
        }
        
        float viewportWidth = 0.5733333f / aspect; //this is a trick you can ignore. This will always fix width to in the same aspect ratio to 1.7
        viewportWidth = Mathf.Clamp(viewportWidth, 0.0f, 1.0f);

        Rect rect = m_camera.rect;
        rect.width = viewportWidth;
        rect.x = (1.0f - viewportWidth) / 2.0f;

        m_camera.rect = rect;
    }
}
