/*
 * Defines set-decoration data. Transform3 keeps position, rotation and scale in three fixed
 * three-element float arrays. SetPiecePlacementAttributes places one set piece with a Transform3,
 * identifying strings and a material variant index, and SetPieceLayer holds an array of those
 * placements. Transform3 is the only type with logic: its private array setters copy incoming
 * values into the existing arrays instead of replacing them, so each array keeps its identity and
 * length for the object's lifetime.
 */
using Carbon.Attributes;
using Carbon.Core;
using LitJson;
using System;
using static System.Runtime.CompilerServices.MethodImplAttribute;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Runtime.CompilerServices;

namespace Carbon.Levels
{
    public class Transform3
    {
        /// <summary>
        /// Length of every array below; CopyValues also uses it to cap how many elements are
        /// copied.
        /// </summary>
        const int kMaxDimensions = 3;

        /// <summary>
        /// Readonly fixes the array reference, not its contents. The getters hand out these live
        /// arrays, so a caller writing Position[0] changes the transform directly.
        /// </summary>
        readonly float[] mPosition = new float[kMaxDimensions];
        readonly float[] mRotation = new float[kMaxDimensions];
        readonly float[] mScale = new float[kMaxDimensions];

        [JsonNumericalPrecision(3)]
        [PropertyMetadata(true, "Object Position", "Transform", "Where the object is in the world")]
        public float[] Position { [MethodImpl(NoInlining)] get { return mPosition; } [MethodImpl(NoInlining)] private set { CopyValues(value, mPosition); } }

        [JsonNumericalPrecision(3)]
        [PropertyMetadata(true, "Object Rotation", "Transform", "The object rotation")]
        public float[] Rotation { [MethodImpl(NoInlining)] get { return mRotation; } [MethodImpl(NoInlining)] private set { CopyValues(value, mRotation); } }

        [JsonNumericalPrecision(3)]
        [PropertyMetadata(true, "Object Scale", "Transform", "The object scale")]
        public float[] Scale { [MethodImpl(NoInlining)] get { return mScale; } [MethodImpl(NoInlining)] private set { CopyValues(value, mScale); } }

        [MethodImpl(NoInlining)]
        public void SetPosition(float x, float y, float z)
        {
            mPosition[0] = x;
            mPosition[1] = y;
            mPosition[2] = z;
        }

        [MethodImpl(NoInlining)]
        public void SetRotation(float yaw, float pitch, float roll)
        {
            // Index 0 is yaw, 1 pitch and 2 roll, in the same order as the parameters.
            mRotation[0] = yaw;
            mRotation[1] = pitch;
            mRotation[2] = roll;
        }

        [MethodImpl(NoInlining)]
        public void SetScale(float x, float y, float z)
        {
            mScale[0] = x;
            mScale[1] = y;
            mScale[2] = z;
        }

        /// <summary>
        /// Copies at most three elements and leaves the rest of target unchanged. A source of {1,
        /// 2} sets indices 0 and 1 and keeps index 2, a source of five values copies only the first
        /// three, and a null source leaves target untouched.
        /// </summary>
        static void CopyValues(float[] source, float[] target)
        {
            if (source == null)
                return;
            Array.Copy(source, target, System.Math.Min(source.Length, kMaxDimensions));
        }
    }

    public sealed class SetPiecePlacementAttributes
    {
        /// <summary>
        /// No initializer sets this and its setter is private, so it stays null unless that setter
        /// is invoked.
        /// </summary>
        Transform3 mTransform;
        String mBindingId;
        String mThemedModelPath;
        int mMaterialVariantIndex;
        String mCustomRenderingLayer;
        String mEditorOutlinerPath;

        [PropertyMetadata(true, "Transform", "Visual Component", "Position/Transform/Scale of the Set Decoration.")]
        public Transform3 Transform { [MethodImpl(NoInlining)] get { return mTransform; } [MethodImpl(NoInlining)] private set { mTransform = value; } }

        [PropertyMetadata(true, "Identifier", "Visual Component", "The identifier of the Set Decoration.  Used to reference a set dec item from script.")]
        public String BindingId { [MethodImpl(NoInlining)] get { return mBindingId; } [MethodImpl(NoInlining)] set { mBindingId = value; } }

        [PropertyMetadata(true, "Themed Model Path", "Visual Component", "Virtual path to the Set Piece asset.")]
        public String ThemedModelPath { [MethodImpl(NoInlining)] get { return mThemedModelPath; } [MethodImpl(NoInlining)] set { mThemedModelPath = value; } }

        [PropertyMetadata(true, "Material Variation", "Visual Component", "Material variation number of this set dec piece")]
        public int MaterialVariantIndex { [MethodImpl(NoInlining)] get { return mMaterialVariantIndex; } [MethodImpl(NoInlining)] set { mMaterialVariantIndex = value; } }

        [PropertyMetadata(true, "Custom Rendering Layer", "Visual Component", "Custom GameObject Rendering Layer.")]
        public String CustomRenderingLayer { [MethodImpl(NoInlining)] get { return mCustomRenderingLayer; } [MethodImpl(NoInlining)] set { mCustomRenderingLayer = value; } }

        [PropertyMetadata(true, "Editor Outliner Path", "Misc", "Path to object in the editor outliner.")]
        public String EditorOutlinerPath { [MethodImpl(NoInlining)] get { return mEditorOutlinerPath; } [MethodImpl(NoInlining)] set { mEditorOutlinerPath = value; } }
    }

    [AttributeType]
    public class SetPieceLayer : ObjectBase
    {
        /// <summary>
        /// Null until assigned; SetDecoration exposes it under the JsonElement name SetDecorations.
        /// </summary>
        SetPiecePlacementAttributes[] mSetDecoration;

        [PropertyMetadata(true, "Set Decoration", "Misc", "Set Decoration")]
        [JsonElement(Name = "SetDecorations")]
        public SetPiecePlacementAttributes[] SetDecoration { [MethodImpl(NoInlining)] get { return mSetDecoration; } [MethodImpl(NoInlining)] set { mSetDecoration = value; } }
    }
}
