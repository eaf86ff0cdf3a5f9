// Stands in for the Unity engine: Camera (no renderer: Render() fills the target texture with the background colour).
// The settings are serialized fields, so Instantiate copies them as Unity does.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        Matrix4x4? customProjection;

        [field: SerializeField] public float depth { get; set; }
        [field: SerializeField] public bool orthographic { get; set; }
        [field: SerializeField] public float orthographicSize { get; set; } = 5f;
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        [field: SerializeField] public float farClipPlane { get; set; } = 1000f;
        [field: SerializeField] public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
        [field: SerializeField] public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Without a target texture this is a fixed 16:9, whereas Unity uses the screen's aspect.
        /// </summary>
        public float aspect => targetTexture != null && targetTexture.height > 0 ? (float)targetTexture.width / targetTexture.height : 16f / 9f;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue) return customProjection.Value;
                if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float h = orthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
            }
            set => customProjection = value;
        }

        public void ResetProjectionMatrix() => customProjection = null;

        public void Render()
        {
            if (targetTexture != null) targetTexture.Fill(backgroundColor);
        }
    }
}
