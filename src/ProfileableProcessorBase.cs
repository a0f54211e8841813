/*
 * Wraps each processor run in a profiler sample. Process is sealed: it opens a sample under the
 * category and name given to the constructor, calls the subclass's DoProcess, then closes the
 * sample. The profiler is bound through IUse and set to null on unbind.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;

namespace Carbon.Simulation
{
  public abstract class ProfileableProcessorBase<TEntity, TCreationPayload> : Processor<TEntity, TCreationPayload>, IUse<ScopeBasedProfiler<SimProfilerCategory>>
    where TEntity : EntityType
    where TCreationPayload : struct, IParentProvider<TEntity>
  {
    protected ScopeBasedProfiler<SimProfilerCategory> mProfiler;

    protected readonly SimProfilerCategory mProfilerCategory;

    private readonly string mProfileSampleName;

    #region Constructors
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected ProfileableProcessorBase(SimProfilerCategory category, string name)
    {
      mProfilerCategory = category;
      mProfileSampleName = name;
    }
    #endregion

    #region Processor
    [MethodImpl(MethodImplOptions.NoInlining)]
    public sealed override void Process(EntityProcess<TEntity, TCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
    {
      // A bound profiler is required, since mProfiler is used without a null check. An exception
      // from DoProcess skips EndSample.
      mProfiler.BeginSample(mProfilerCategory, mProfileSampleName);

        DoProcess(entityProcess, consistencyRecord);

      mProfiler.EndSample(mProfilerCategory, mProfileSampleName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<ScopeBasedProfiler<SimProfilerCategory>>.Bind(ScopeBasedProfiler<SimProfilerCategory> service)
    {
      mProfiler = service;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void IUse<ScopeBasedProfiler<SimProfilerCategory>>.Unbind(ScopeBasedProfiler<SimProfilerCategory> service)
    {
      mProfiler = null;
    }
    #endregion

    /// <summary>
    /// Subclasses put their per-tick work here, because Process is sealed.
    /// </summary>
    protected abstract void DoProcess(EntityProcess<TEntity, TCreationPayload> entityProcess, IConsistencyRecord consistencyRecord);
  }
}
