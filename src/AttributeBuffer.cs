/*
 * Keeps three object graphs for one buffable object: the raw object, plus a base copy and a buffed
 * copy that Initialize makes from it with DeepCopy. AddBuff, RemoveBuff and a bucket only queue
 * BuffModifiedActions. CalculateBuffs folds that queue into AppliedBuffs, calls Reset, then
 * reapplies every applied buff to the buffed copy. It does so through accessors built by
 * reflection and cached per buff in mPropertyAccessorMap. The cache and the queue live only for
 * one CalculateBuffs call and are cleared at its end. Initialize must run before any object
 * getter, because each getter asserts that its object was set.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class AttributeBuffer
    {
        /// <summary>
        /// Per-buff accessor filled by CacheProperty: Buffed is the member object in the buffed
        /// copy that ApplyBuff writes into, and Unbuffed is the matching value read from the base
        /// copy.
        /// </summary>
        private struct BuffPathAccess
        {
            /// <summary>
            /// Stored for buffs whose target cannot be resolved, so later lookups hit the map
            /// instead of resolving again; its delegate and both objects are null.
            /// </summary>
            public static readonly BuffPathAccess Invalid = default;

            public ApplyModificationAction ApplyBuff;
            public object Buffed, Unbuffed;
        }
        private delegate void ApplyModificationAction(object target, BuffAttributes buff, int scalar);

        #region Properties
        Suid mID;

        public ObjectBase RawObject { [MethodImpl(MethodImplOptions.NoInlining)] get { ASSERT.IsNotNull(mRawObj, "Not instantiated correctly."); return mRawObj; } }
        public ObjectBase BaseObj { [MethodImpl(MethodImplOptions.NoInlining)] get { ASSERT.IsNotNull(mBaseObj, "Not instantiated correctly."); return mBaseObj; } }
        public ObjectBase BuffedObj { [MethodImpl(MethodImplOptions.NoInlining)] get { ASSERT.IsNotNull(mBuffedObj, "Not instantiated correctly."); return mBuffedObj; } }
        public Suid ID { [MethodImpl(MethodImplOptions.NoInlining)] get { return mID; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mID = value; } }
        #endregion

        /// <summary>
        /// Changes waiting for the next CalculateBuffs, which folds them into AppliedBuffs and then
        /// clears this list.
        /// </summary>
        public readonly Collection<BuffModifiedAction> UnprocessedBuffModifications = new Collection<BuffModifiedAction>();
        /// <summary>
        /// Buffs in effect with their stack counts, sorted by Precedence through SortBuffs; their
        /// order decides both application order and the checksum.
        /// </summary>
        public readonly Collection<AppliedBuffEntry> AppliedBuffs = new Collection<AppliedBuffEntry>();

        private readonly Dictionary<BuffAttributes, BuffPathAccess> mPropertyAccessorMap = new Dictionary<BuffAttributes, BuffPathAccess>();
        private ObjectBase mRawObj, mBaseObj, mBuffedObj;

        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(ObjectBase obj, ObjectMigrationCharacteristics migrationCharacteristics)
        {
            ASSERT.IsNotNull(obj);
            ASSERT.IsNotNull(migrationCharacteristics);

            // AttributeBufferCollection keys the buffer by this ID, so it must be set before the
            // buffer is added there.
            ID = obj.ID;

            mRawObj = obj;
            // Base and buffed start as separate copies, so buffs written into the buffed copy do
            // not land on the raw object's graph.
            mBaseObj = (ObjectBase)mRawObj.DeepCopy();
            mBuffedObj = (ObjectBase)mRawObj.DeepCopy();

            // Buffers are reused from a pool, so state left over from the previous object is
            // dropped here.
            mPropertyAccessorMap.Clear();
            UnprocessedBuffModifications.Clear();
            AppliedBuffs.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetRawObjAs<T>() where T : ObjectBase
        {
            return (T)RawObject;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetBaseObjAs<T>() where T : ObjectBase
        {
            return (T)BaseObj;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetBuffedObjAs<T>() where T : ObjectBase
        {
            return (T)BuffedObj;
        }

        /// <summary>
        /// Always returns true. The buff takes effect only when CalculateBuffs processes the queued
        /// action, which targets this buffer's own ID so that its assertion holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddBuff(BuffAttributes buff, int scalar = 1)
        {
            UnprocessedBuffModifications.Add(new BuffModifiedAction(ModificationOperation.Add, new AppliedBuffEntry(buff, scalar), ID));
            return true;
        }

        /// <summary>
        /// The same modification as AddBuff, marked as a removal by its Remove mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveBuff(BuffAttributes buff, int scalar = 1)
        {
            UnprocessedBuffModifications.Add(new BuffModifiedAction(ModificationOperation.Remove, new AppliedBuffEntry(buff, scalar), ID));
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ClearBuffs()
        {
            // Returns false when nothing is queued or applied, and then leaves the buffed copy
            // untouched; otherwise it also resets the buffed copy, since the buffs it reflected
            // are gone.
            if(UnprocessedBuffModifications.Count != 0 || AppliedBuffs.Count != 0)
            {
                UnprocessedBuffModifications.Clear();
                AppliedBuffs.Clear();

                Reset();

                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            // CalculateBuffs calls this before reapplying all applied buffs, so each recalculation
            // starts from the state this assignment leaves rather than stacking on earlier
            // results.
            Carbon.Attributes.Utilities.AssignMembers(BaseObj, BuffedObj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Reparent(ObjectBase reparent)
        {

            ASSERT.IsNotNull(reparent, "reparent is Null");

            // Compared by reference: passing the current base returns false and skips the reset.
            // Any other object becomes the base and the buffed copy is reset against it, while
            // AppliedBuffs stay until the next CalculateBuffs reapplies them.
            if (reparent == mBaseObj)
            {
                return false;
            }

            mBaseObj = reparent;
            Reset();

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MigrateWithReplacedReferences(ObjectMigrationCharacteristics migrationCharacteristics)
        {
            mRawObj = (ObjectBase)mRawObj.DeepCopy();
            mBaseObj = (ObjectBase)mBaseObj.DeepCopy();
            mBuffedObj = (ObjectBase)mBuffedObj.DeepCopy();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CalculateBuffs()
        {
            //Apply inherited unprocessed buff additions from parents
            for(int i = 0; i < UnprocessedBuffModifications.Count; ++i)
            {
                BuffModifiedAction buffChange = UnprocessedBuffModifications[i];

                // Each queued change must target this buffer and carry a buff; the check compares
                // against the buffed copy's ID, which Initialize took from the raw object.
                ASSERT.IsTrue(
                    buffChange.TargetID == mBuffedObj.ID && buffChange.BuffEntry.Buff != null,
                    "Cascaded a BuffModifiedAction to the wrong AttributeBuffer or applied a null buff"
                );

                // Resolving the accessor here makes a buff that cannot reach a member of this
                // object assert as soon as it is processed.
                CacheProperty(buffChange.BuffEntry.Buff);
                SortBuffs();

                // An add appends a new entry even if the same buff is already applied; BuffBucket
                // edits the stack count of an existing entry directly instead.
                if(buffChange.Mode == ModificationOperation.Add)
                {
                    AppliedBuffs.Add(new AppliedBuffEntry(buffChange.BuffEntry.Buff, buffChange.BuffEntry.Scalar));
                }
                else
                {
                    //Remove that buff mod from AppliedBuffs
                    for(int j = AppliedBuffs.Count - 1; j >= 0; --j)
                    {
                        // A removal scans from the end and drops only the last entry whose buff ID
                        // matches; with no match nothing changes.
                        if(AppliedBuffs[j].Buff.ID == buffChange.BuffEntry.Buff.ID)
                        {
                            AppliedBuffs.RemoveAt(j);
                            break;
                        }
                    }
                }
            }

            //Recalculate modified attributes
            Reset();

            // Buffs are applied in AppliedBuffs order, so lower Precedence goes first; each one
            // writes into its buffed member with the entry's stack count.
            using(var iterator = AppliedBuffs.GetEnumerator())
            {
                while(iterator.MoveNext())
                {
                    AppliedBuffEntry appliedBuff = iterator.Current;

                    CacheProperty(appliedBuff.Buff);

                    BuffPathAccess operation = mPropertyAccessorMap[appliedBuff.Buff];

                    operation.ApplyBuff(operation.Buffed, appliedBuff.Buff, appliedBuff.Scalar);
                }
            }

            // UpdateAppliedBuffs needs the accessors cached above, so it must run before the cache
            // is cleared.
            UpdateAppliedBuffs();

            // Dropped so that the next calculation resolves every accessor again against the
            // objects current at that time.
            mPropertyAccessorMap.Clear();
            UnprocessedBuffModifications.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateAppliedBuffs()
        {
            for(int i = 0; i < AppliedBuffs.Count; ++i)
            {
                AppliedBuffEntry appliedBuff = AppliedBuffs[i];

                CacheProperty(appliedBuff.Buff);

                BuffPathAccess operation = mPropertyAccessorMap[appliedBuff.Buff];
                // Passes the buffed member, the stack count and the base object; a null result
                // means this buff has nothing to write back, and the entry is skipped.
                var extractedRaw = appliedBuff.Buff.ResolveModificationWithBuff(
                    operation.Buffed, appliedBuff.Scalar, mBaseObj
                );
                if(extractedRaw == null)
                {
                    continue;
                }

                MethodInfo apply = GetApplyModificationAction(extractedRaw.GetType());
                // The stack count is negated, so an entry with 3 stacks passes -3 to the typed
                // ApplyBuff.
                object[] parameters = { mRawObj, appliedBuff.Buff, -appliedBuff.Scalar };

                apply.Invoke(null, parameters);

                // parameters[0] is read back after Invoke and written onto the raw object with a
                // Set operation.
                extractedRaw.ApplyModification(mRawObj.ID, (ObjectBase)parameters[0], ModificationOperation.Set);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private MethodInfo GetApplyModificationAction(Type typeToBuff)
        {
            MethodInfo result;
            // Picks the BuffUtilities overload by exact type; any other type fails the assertion
            // and yields null.
            if(typeToBuff == typeof(int))
                result = BuffUtilities.kApplyIntBuff;
            else if(typeToBuff == typeof(bool))
                result = BuffUtilities.kApplyBoolBuff;
            else if(typeToBuff == typeof(Carbon.Core.Numerics.Q64.Real))
                result = BuffUtilities.kApplyRealBuff;
            else
            {
                ASSERT.AlwaysAssert($"Trying to buff: {typeToBuff}, which is an unsupported value type. We need to add support for {typeToBuff} in Carbon.Simulation.BuffUtilities");
                result = default;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CacheProperty(BuffAttributes buff)
        {
            // Returns true only when it adds a new accessor; a buff already cached, whether valid
            // or Invalid, is not resolved again.
            if(mPropertyAccessorMap.ContainsKey(buff))
            {
                return false;
            }

            // The target is located in the raw object graph, but its unbuffed value is then read
            // from the base copy by the found object's ID.
            ObjectBase obj = buff.ResolveModificationTargetObject(mRawObj);
            if(obj == null)
            {
                ASSERT.AlwaysAssert($"Buff: {buff} cannot be applied to {ID}");

                mPropertyAccessorMap[buff] = BuffPathAccess.Invalid;
                return false;
            }

            object unbuffedObj = BaseObj.GetMemberValueByIndex(obj.ID);

            //If we haven't encountered this object before we must manually copy it as the
            //Buff object will treat obj as reference. Which would cause Resolve() to return itself instead
            //of what unbuffedObj it has.
            if(!mBuffedObj.ContainsObject(obj.ID))
            {
                obj = (ObjectBase)unbuffedObj.DeepCopy();
            }

            // Resolve maps the target onto the buffed copy, giving the object that
            // ApplyBuffToMember later modifies.
            object buffedObj = buff.Resolve(mBuffedObj, obj);

            // Every valid accessor uses the same reflection-based writer, ApplyBuffToMember.
            mPropertyAccessorMap[buff] = new BuffPathAccess()
            {
                Buffed = buffedObj,
                Unbuffed = unbuffedObj,

                ApplyBuff = ApplyBuffToMember
            };

            return true;
        }

        /// <summary>
        /// Writes the buffed value into the target's PropertyName member: the member's value goes
        /// through the ApplyBuff of its type (int, bool or Q64 Real) with the buff and its stacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyBuffToMember(object target, BuffAttributes buff, int scalar)
        {
            // The property is looked up by name on the target's runtime type on every call;
            // nothing is cached.
            PropertyInfo property = target.GetType().GetProperty(buff.PropertyName);
            MethodInfo apply = GetApplyModificationAction(property.PropertyType);
            property.SetValue(target, apply.Invoke(null, new object[] { property.GetValue(target), buff, scalar }));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SortBuffs()
        {
            // BuffComparison orders entries by ascending Precedence.
            AppliedBuffs.Sort(BuffUtilities.BuffComparison);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // 17 << 5 is 544, and 544 * 23 is 12512, to which the raw checksum is added. Each
            // applied buff then repeats the shift, multiply and add, so the result depends on buff
            // order; in an unchecked context, overflow wraps.
            int hash = 17;

            hash <<= 5;
            hash = (hash * 23) + mRawObj.GetChecksum();

            for (int i = 0; i < AppliedBuffs.Count; ++i)
            {
                hash <<= 5;
                hash = (hash * 23) + AppliedBuffs[i].GetChecksum();
            }

            return hash;
        }
        #endregion
    }
}
