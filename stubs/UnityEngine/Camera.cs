// Stand-in for Unity's Camera: a plain pinhole camera over Screen.width and height; nothing is
// rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public Color backgroundColor;
        public int cullingMask = -1;
        public float depth;
        /// <summary>The part of the screen the camera draws to, from 0 to 1.</summary>
        public Rect rect = new Rect(0, 0, 1, 1);

        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        float Focal { get { return pixelRect.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f); } }
        float CenterX { get { var r = pixelRect; return r.x + r.width / 2f; } }
        float CenterY { get { var r = pixelRect; return r.y + r.height / 2f; } }

        public Ray ScreenPointToRay(Vector3 p)
        {
            var local = new Vector3(p.x - CenterX, p.y - CenterY, Focal);
            // The ray starts at the camera's position, whereas Unity's starts on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            if (Mathf.Abs(local.z) < 1e-6f) return new Vector3(CenterX, CenterY, 0);
            return new Vector3(CenterX + local.x * Focal / local.z, CenterY + local.y * Focal / local.z, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var local = new Vector3((p.x - CenterX) * p.z / Focal, (p.y - CenterY) * p.z / Focal, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            var s = WorldToScreenPoint(world);
            // This divides by the whole screen, not by pixelRect, so unlike Unity the values are
            // not relative to a camera whose rect is smaller than the screen.
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera camera, Vector3 world)
        {
            return camera == null ? new Vector2(world.x, world.y) : (Vector2)camera.WorldToScreenPoint(world);
        }
    }
}
