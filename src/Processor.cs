using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Log;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
  /// <summary> A base class for simulation processors. </summary>
  /// <typeparam name="TEntity"> Type of process, i.e. Sim. </typeparam>
  /// <typeparam name="TCreationPayload"> Type of IParentProvider, i.e. module with simulation name. </typeparam>
  public abstract class Processor<TEntity, TCreationPayload> : ISetUp, IUse<EntityProcess<TEntity, TCreationPayload>>
      where TEntity : EntityType where TCreationPayload : struct, IParentProvider<TEntity>
  {
    private Name mProcName;
    private EntityProcess<TEntity, TCreationPayload> mEntityProcess;

    public abstract void Process(EntityProcess<TEntity, TCreationPayload> entityProcess, IConsistencyRecord consistencyRecord);

    /// <summary>
    /// The process the processor is bound to.
    /// </summary>
    protected EntityProcess<TEntity, TCreationPayload> BoundEntityProcess { [MethodImpl(MethodImplOptions.NoInlining)] get { return mEntityProcess; } }

    public Name ProcName { [MethodImpl(MethodImplOptions.NoInlining)] get { return mProcName; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mProcName = value; } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<EntityProcess<TEntity, TCreationPayload>>.Bind(EntityProcess<TEntity, TCreationPayload> service)
    {
      // Only one process can be bound: binding null, or binding again while one is bound, throws.
      if (service == null)
      { throw CarbonException.Nullity(nameof(service)); }
      if (mEntityProcess != null)
      { throw new CarbonException($"We've already bound {nameof(EntityProcess<TEntity, TCreationPayload>)}."); }

      mEntityProcess = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<EntityProcess<TEntity, TCreationPayload>>.Unbind(EntityProcess<TEntity, TCreationPayload> service)
    {
      if (service == null) { throw CarbonException.Nullity(nameof(service)); }
      // Only the bound instance may be unbound. Afterwards, Bind accepts a process again.
      if (mEntityProcess != service) { throw new CarbonException($"We've already unbound {nameof(EntityProcess<TEntity, TCreationPayload>)}."); }

      mEntityProcess = null;
    }

    /// <summary>
    /// Lifecycle hooks default to no-ops, so override only the ones a processor needs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void SetUp() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void TearDown() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnInitialize(EntityProcess<TEntity, TCreationPayload> entityProcess) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnShutdown(EntityProcess<TEntity, TCreationPayload> entityProcess) { }

    /// <summary>
    /// Called on every processor before any processor's SetUp, so a processor can offer services
    /// to the others.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void AddServicesToContext(ServiceContext context) { }
  }
}
