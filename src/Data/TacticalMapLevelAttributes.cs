/*
 * Stores per-level tactical map settings: a streamable fog-of-war overlay texture and the camera's
 * position, rotation, field of view and clip planes. Every property is a plain get/set over its
 * field, so values reach readers exactly as authored, with no clamping or unit conversion here.
 * All six properties are marked required in their metadata.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Components.Levels;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class TacticalMapLevelAttributes : ObjectBase
    {
        private StreamableAssetDescriptor _fowOverlayTexture;
        private Vec3 _cameraPosition;
        private Vec3 _cameraRotation;
        private float _cameraFoV;
        private float _cameraNearClipPlane;
        private float _cameraFarClipPlane;

        /// <summary>
        /// The asset attribute sets AssetBundleSubPath to tacticalmap/textures for this texture.
        /// </summary>
        [PropertyMetadata(required: true,
                          displayName: "Fog of War Overlay Texture",
                          category: "Tactical Map",
                          description: "Texture used as a tactical overlay while in Tactical Map mode.")]
        [StreamableAssetTypeProperty(AssetBundleSubPath = @"tacticalmap/textures")]
        public StreamableAssetDescriptor FogOfWarOverlayTexture
        {
            get => _fowOverlayTexture;
            set => _fowOverlayTexture = value;
        }

        [PropertyMetadata(required: true,
                          displayName: "Camera Position",
                          category: "Tactical Map",
                          description: "Define the position used for TacticalMap camera.")]
        public Vec3 CameraPosition
        {
            get => _cameraPosition;
            set => _cameraPosition = value;
        }

        /// <summary>
        /// Rotation is held as a three-component Vec3, the same type as the position.
        /// </summary>
        [PropertyMetadata(required: true,
                          displayName: "Camera Rotation",
                          category: "Tactical Map",
                          description: "Define the rotation used for TacticalMap camera.")]
        public Vec3 CameraRotation
        {
            get => _cameraRotation;
            set => _cameraRotation = value;
        }

        /// <summary>
        /// No ValueRange metadata here, unlike ProgressionOneTimeItem.ApplyAtLevel, so any float is
        /// accepted.
        /// </summary>
        [PropertyMetadata(required: true,
                          displayName: "Tactical Map Camera Field of View",
                          category: "Tactical Map",
                          description: "Define Tactical Map Camera Field of View.")]
        public float CameraFoV
        {
            get => _cameraFoV;
            set => _cameraFoV = value;
        }

        /// <summary>
        /// Near and far planes are independent fields; nothing in this class keeps the near value
        /// below the far one.
        /// </summary>
        [PropertyMetadata(required: true,
                          displayName: "Tactical Map Camera Near Clip Plane",
                          category: "Tactical Map",
                          description: "Define Tactical Map Camera Near Clip Plane.")]
        public float CameraNearClipPlane
        {
            get => _cameraNearClipPlane;
            set => _cameraNearClipPlane = value;
        }
        
        /// <summary>
        /// Paired with CameraNearClipPlane; together the two bound the depth range the camera
        /// draws.
        /// </summary>
        [PropertyMetadata(required: true,
                          displayName: "Tactical Map Camera Far Clip Plane",
                          category: "Tactical Map",
                          description: "Define Tactical Map Camera Far Clip Plane.")]
        public float CameraFarClipPlane
        {
            get => _cameraFarClipPlane;
            set => _cameraFarClipPlane = value;
        }
    }
}
