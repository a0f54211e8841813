/*
 * Holds the settings for attaching one entity to another and turns them into a runtime action.
 * Offset and DetachOption are set in the editor through their property metadata. CreateAction then
 * builds an AttachAction that is constructed with this provider as its source of settings.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Actions;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
  /// <summary>
  /// An action provider for an entity attachment action.
  /// </summary>
  [AttributeType]
  public sealed class AttachActionProvider : EntityAccessoryActionProviderBase
  {
    private Vector3 mOffset;
    private DetachOption mDetachOption;

    /// <summary>
    /// The attached entity's position relative to the entity it is attached to, stored in the Q64
    /// numeric vector type.
    /// </summary>
    [PropertyMetadata(
      editable: true,
      displayName: "Attachment Offset",
      category: "Attachment",
      description: "The offset at which the attachment entity will be at from the attached to entity.")]
    public Vector3 Offset { [MethodImpl(MethodImplOptions.NoInlining)] get => mOffset; [MethodImpl(MethodImplOptions.NoInlining)] set => mOffset = value; }

    [PropertyMetadata(
      editable: true,
      displayName: "Detach Option",
      category: "Attachment",
      description: "Determines what happens when the entity is detached.")]
    public DetachOption DetachOption { [MethodImpl(MethodImplOptions.NoInlining)] get => mDetachOption; [MethodImpl(MethodImplOptions.NoInlining)] set => mDetachOption = value; }

    /// <summary>
    /// Creates an entity attachment action.
    /// </summary>
    /// <returns>The entity attachment action.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ActionBase CreateAction()
    {
      // Each call builds a new action around this provider. Nothing is cached here, so every
      // caller gets its own instance.
      AttachAction del = new AttachAction(this);

      return del;
    }
  }
}
