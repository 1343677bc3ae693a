/*
 * Tracks achievement conditions and the unlocks they grant. Awake loads the manifests, builds one
 * ConditionData per manifest entry, indexes it by every event type it uses, restores saved
 * progress and then checks Steam for unlocks that were never reported. ProcessEvent sends each
 * CollectorEvent to the conditions indexed under its type and skips disabled ones and ones whose
 * prerequisites are still locked. On completion it grants materials, notifies the UI, saves, and
 * reports the achievement to Steam. Run and floor events reset session progress and re-evaluate
 * character-only conditions. Unlock queries for items, characters, archetypes and features all
 * read the reward-to-condition dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DG.Tweening;
using UnityAtoms;
using UnityEngine;
using VContainer;
using Debug = UnityEngine.Debug;
using Steamworks;
using System.Threading;

namespace NORDEVEX.Collector
{
    /// <summary>
    /// Responsible for laoding/saving AchievementDatas and processing for collecting achievements.
    /// Handle Rewards for achievements unlock
    /// </summary>
    [DefaultExecutionOrder(-1)]
    [AutoContainerRegister]
    public class CollectorManager : MonoBehaviour, IUnlockStatusProvider
    {
        /// <summary>
        /// Set only by the first Awake to run; any later instance leaves it pointing at the first
        /// one.
        /// </summary>
        private static CollectorManager _Instance;
        public static CollectorManager Instance => _Instance;

    #region Runtime Condition

        private ConditionManifest conditionManifest;
        private CharacterDataManifest characterDataManifest;
        
        private InventoryItemManifest inventoryItemManifest;

    #endregion
        
        /// <summary>
        /// Holds the last FindConditionProgress result, which replaces the previous contents;
        /// SerializeField makes it visible in the Inspector.
        /// </summary>
        [SerializeField] private List<ConditionData> resultFindConditionProgress = new();

        /// <summary>
        /// Maps each reward to the first condition that grants it. InitializeConditions logs and
        /// skips any later condition that grants the same reward.
        /// </summary>
        private Dictionary<UnlockableScriptableObject, ConditionData> _managedUnlockDict = new Dictionary<UnlockableScriptableObject, ConditionData>();

        public int ConditionCount => conditionDatas.Count;
        public List<ConditionData> ConditionProgress => conditionDatas;

        private List<ConditionData> conditionDatas = new List<ConditionData>();
        /// <summary>
        /// Reverse index from event type to conditions. A condition is listed under every type in
        /// its UsedEventTypes, so one ConditionData can sit in several lists.
        /// </summary>
        private Dictionary<CollectorEventType, List<ConditionData>> _handlerMap = new Dictionary<CollectorEventType, List<ConditionData>>();
        /// <summary>
        /// Toggled by DevUnlockAll. While set, IsItemUnlocked returns true for everything and
        /// IsCharacterUnlocked returns true for character IDs below 39.
        /// </summary>
        private bool _unlockAllCheat;
        private GameConfig _gameConfig;
        
        [SerializeField] private bool isUnlockStatue;
        
        const string saveKey = "unlockProgress";
        
        /// <summary>
        /// Indexed by (int)CollectorEventType. True means at least one condition of that type is
        /// still locked, or the type has no conditions. HasUncompletedCondition treats any type
        /// past the end of the array as having nothing to do.
        /// </summary>
        private bool[] uncompletedConditions = new bool[1052];

        private CollectorEventHandlerFactory handlerFactory = new CollectorEventHandlerFactory();
        /// <summary>
        /// Collects every condition whose unlockItem is this reward; several conditions may grant
        /// the same item.
        /// </summary>
        private void FindConditionProgress(UnlockableScriptableObject reward)
        {
            resultFindConditionProgress.Clear();
            foreach (var condData in conditionDatas)
            {
                if (reward == condData.unlockItem)
                {
                    resultFindConditionProgress.Add(condData);
                }
            }
        }
        
        
        
        public Dictionary<UnlockableScriptableObject, ConditionData> ManagedunlockDict
            => _managedUnlockDict;


        public List<RewardStatus> ManagedRewards
        {
            get
            {
                // Builds a new list of struct snapshots on every get, so editing a RewardStatus
                // has no effect on the dictionary.
                return _managedUnlockDict.Keys.Select(r => new RewardStatus()
                {
                    item = r,
                    isUnlocked = _managedUnlockDict[r].isUnlocked
                }).ToList();
            }
        }
        public List<CharacterData> UnlockedCharacters
        {
            get
            {
                // Returns null rather than an empty list when there is no instance or the
                // character manifest failed to load.
                if (Instance == null || characterDataManifest == null)
                {
                    return null;
                }

                return characterDataManifest.list.FindAll(IsCharacterUnlocked);
            }
        }

        /// <summary>
        /// Also includes disabled conditions; a new list is built on each call.
        /// </summary>
        public List<IConditionData> LockedConditions => conditionDatas.Where(x => x.isUnlocked == false).Select(x => (IConditionData)x).ToList();
        
        public bool IsUnlockStatue => isUnlockStatue;



        public void DevUnlockAll()
        {
            _unlockAllCheat = !_unlockAllCheat;
        }
        
        #region MonoBehaviour

        private void Awake()
        {
            Debug.Log("CollectorManager Awake");
            if (!_Instance)
            {
                _Instance = this;
            }

            characterDataManifest = Resources.Load<CharacterDataManifest>("Manifests/CharacterDataManifest");
            inventoryItemManifest = Resources.Load<InventoryItemManifest>("Manifests/InventoryItemManifest");
            _gameConfig = Resources.Load<GameConfig>("GameConfig");
            // Chooses the condition set for the configured build; any other target leaves
            // conditionManifest unassigned.
            switch (_gameConfig.buildTarget)
            {
                case BuildTarget.Main:
                    conditionManifest = 
                        Resources.Load<ConditionManifest>("Manifests/ConditionManifest_MAIN");
                    break;
                case BuildTarget.Demo:
                    conditionManifest = 
                        Resources.Load<ConditionManifest>("Manifests/ConditionManifest_DEMO");
                    break;
            }

            InitializeConditions(); //do it before processLog which require data structure ready.
            // Must run after InitializeConditions, because it reads _handlerMap and the isUnlocked
            // values restored from the save.
            InitializeUncompletedConditionsLookup();
            
            // Requires TAGameManager, the DI container's ILevelSpawner and DataManager to exist
            // already when this Awake runs.
            TAGameManager.Instance.OnRunStart += HandleNewRunStart;
            TAGameManager.Instance.OnRunEnd += HandleRunTermination;

            var levelSpawner = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
            levelSpawner.eventStartLevel += HandleNewFloorStart;
            DataManager.Instance.OnChangeMaterialValue += HandleMaterialValueChanged;
            
            // Evaluates MaterialChanged conditions once against the current material total, so
            // thresholds already reached in saved data unlock at startup.
            HandleMaterialValueChanged();
            
            // Runs last so that the comparison with Steam uses the unlock state restored from the
            // save.
            SyncAchievements();
        }

        private Callback<UserStatsReceived_t> m_UserStatsReceived;
        private Thread mainThread;
        /// <summary>
        /// Records the calling thread so OnUserStatsReceived can tell where it is invoked. The
        /// callback handle is kept in a field so the registration stays alive.
        /// </summary>
        private void InitializeAchievements()
        {
            mainThread = Thread.CurrentThread;

            SteamUserStats.RequestCurrentStats();
            m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        }

        /// <summary>
        /// Reports every condition that is unlocked locally but not achieved on Steam, in one
        /// batch. Example: with three conditions, two unlocked locally and one of those already
        /// achieved on Steam, needSyncList holds one name. Nothing happens unless the callback
        /// arrives on the recorded thread, and every exception is swallowed.
        /// </summary>
        private void OnUserStatsReceived(UserStatsReceived_t pCallback)
        {
            try
            {
                int counter = 0;
                var needSyncList = new List<string>();
                var isMainThread = mainThread.Equals(Thread.CurrentThread);
                if (isMainThread)
                {
                    Debug.Log("OnUserStatsReceived, isMainThread " + isMainThread + " gameID " + pCallback.m_nGameID + " result " +
                              pCallback.m_eResult);
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    foreach (var cond in conditionDatas)
                    {
                        counter++;
                        // The condition name is the Steam achievement ID, the same one that
                        // EmitUnlockedConditions gets through I2TermsUtility.
                        SteamUserStats.GetAchievement(cond.condition.name, out var achieved);
                        if (cond.isUnlocked && !achieved)
                        {
                            needSyncList.Add(cond.condition.name);
                        }
                    }
                    sw.Stop();
                    Debug.Log("Checking Achievement done, elapsed time ms: " + sw.ElapsedMilliseconds + ", needSyncCount " + needSyncList.Count + " total " + counter);
                    if (needSyncList.Count > 0)
                    {
                        // Sync Achievements
                        SteamAchievement.CompleteAchievements(needSyncList, true);
                    }
                }
            }
            catch (Exception e)
            {
                // Possible exception is thrown only in development, sync achievements will not work for unknow reason.
                // Ignore it and quit
            }
        }
        /// <summary>
        /// Steam sync is skipped for non-Steam builds, and also when SteamManager is not
        /// initialized; this method does not retry.
        /// </summary>
        private void SyncAchievements()
        {
            if (!_gameConfig.isSteamBuild)
            {
                return;
            }
            if (!SteamManager.Initialized)
            {
                Debug.LogWarning("SteamManager not initialized");
                return;
            }
            InitializeAchievements();
            

        }

        /// <summary>
        /// Rebuilds all condition data from the already loaded manifest and the save. The same list
        /// objects are cleared and refilled, so references to ConditionProgress stay valid. New
        /// ConditionData objects lose isDisabled and session progress. Event subscriptions are not
        /// repeated.
        /// </summary>
        public void Reload()
        {
            _managedUnlockDict.Clear();
            _handlerMap.Clear();
            conditionDatas.Clear();
            InitializeConditions();
            InitializeUncompletedConditionsLookup();
        }

        /// <summary>
        /// Builds a ConditionData tree that mirrors a CombinedCondition's children, down to the
        /// leaves. Child nodes carry no reward or materials and are kept out of conditionDatas and
        /// _handlerMap. Loading, saving and CheckDisableConditionOnCharID reach them only through
        /// childrenConditionData.
        /// </summary>
        private void SetupConditionalData(ConditionData conditionData)
        {
            // Link child conditions if need
            if (conditionData.condition is CombinedCondition)
            {
                var combinedCondition = conditionData.condition as CombinedCondition;
                conditionData.childrenConditionData = new ConditionData[combinedCondition.childrenConditions.Length];
                for (var j = 0; j < conditionData.childrenConditionData.Length; j++)
                {
                    var childCondition = combinedCondition.childrenConditions[j];
                    var handler = handlerFactory.GetHandler(childCondition.eventType, childCondition);
                    // Unlike at top level, a child without a handler is still created, with a null
                    // handlerObject.
                    if (handler == null)
                    {
                        Debug.LogWarning("[CollectorManager] ConditionHandler not found for condition: " + childCondition.name);
                    }
                    conditionData.childrenConditionData[j] = new ConditionData
                    {
                        condition = combinedCondition.childrenConditions[j], handlerObject = handler
                    };
                    // Recursively go into grandchildren
                    SetupConditionalData(conditionData.childrenConditionData[j]);
                }
            }
        }

        /// <summary>
        /// Example: if event type 5 has two conditions and both are unlocked, its flag becomes
        /// false and ProcessEvent skips type 5 entirely. Types that have no conditions keep the
        /// default true.
        /// </summary>
        private void InitializeUncompletedConditionsLookup()
        {
            // 1. default to true
            Array.Fill(uncompletedConditions, true);
            
            // 2. scan the uncompletedConditions and check for uncompleted ones
            foreach (var entry in _handlerMap)
            {
                var eventType = (int)entry.Key;
                if (eventType < uncompletedConditions.Length)
                {
                    uncompletedConditions[eventType] = entry.Value.Any(condData => !condData.isUnlocked);
                }
            }
        }

        /// <summary>
        /// Only entries that are still true are rechecked, so a flag can go from true to false here
        /// but never back. Only InitializeUncompletedConditionsLookup, called from Awake and
        /// Reload, resets the flags.
        /// </summary>
        private void UpdateUncompletedConditionLookupEntry(ConditionData updatedData)
        {
            foreach (var eventType in updatedData.condition.UsedEventTypes)
            {
                var eventTypeIndex = (int)eventType;
                // if there is an uncompleted condition for this event type then spend time to check it
                // otherwise no need to update entry, because it should be completed already
                if (eventTypeIndex < uncompletedConditions.Length
                    && uncompletedConditions[eventTypeIndex]
                    && _handlerMap.ContainsKey(eventType))
                {
                    uncompletedConditions[eventTypeIndex] = _handlerMap[eventType].Any(condData => !condData.isUnlocked);
                }
            }
        }

        /// <summary>
        /// Runs three passes in order. It builds the data and indexes, then links prerequisites,
        /// which needs every ConditionData to exist, and finally overlays the saved state.
        /// </summary>
        private void InitializeConditions()
        {
            
            void AddHandler(CollectorEventType eventType, ConditionData conditionData)
            {
                if (_handlerMap.ContainsKey(eventType))
                {
                    _handlerMap[eventType].Add(conditionData);
                }
                else
                {
                    _handlerMap.Add(eventType, new List<ConditionData> { conditionData});
                }
            }
            // 1. scan the source asset to get "condition-handler-reward" bindings
            // and then load saved data to create runtime data.
            foreach (var entry in conditionManifest.list)
            {
                var condition = entry.condition;
                // An entry without a handler is dropped completely: no data, no reward mapping, no
                // index entry. Its saved record is later reported as not found.
                var handler = handlerFactory.GetHandler(condition.eventType, condition);
                if (handler == null)
                {
                    Debug.LogWarning("[CollectorManager] ConditionHandler not found for condition: " + condition.name);
                    continue;
                }
                var conditionData = new ConditionData
                {
                    condition = condition,
                    unlockItem = entry.unlockReward,
                    rewardMaterial1 = entry.rewardMaterial1,
                    rewardMaterial2 = entry.rewardMaterial2,
                    isUnlocked = false,
                    handlerObject = handler
                };
                SetupConditionalData(conditionData);

                conditionDatas.Add(conditionData);

                if (entry.unlockReward != null)
                {
                    if (_managedUnlockDict.ContainsKey(entry.unlockReward))
                    {
                        Debug.LogWarning("[ConditionManifest] Duplicated Reward " + entry.unlockReward);
                    }
                    else
                    {
                        _managedUnlockDict.Add(entry.unlockReward, conditionData);
                    }
                }
                // Assign the ConditionData to corresponding handler
                // Reverse lookup table, assuming one ConditionData can be in multiple handler (i.e. combined)
                foreach (var usedEventType in condition.UsedEventTypes)
                {
                    AddHandler(usedEventType, conditionData);
                }
            }
            // 2. link prerequisite conditions
            foreach (var entry in conditionManifest.list)
            {
                if (entry.prerequisites == null || entry.prerequisites.Length == 0)
                {
                    continue;
                }
                // Prerequisites are matched by Condition reference with linear searches. The error
                // branch is taken when the entry's own condition was dropped for lacking a
                // handler.
                var conditionData = conditionDatas.Find(x => x.condition == entry.condition);
                
                ConditionData FindPrerequisiteData(Condition preq) => conditionDatas.Find(x => x.condition == preq);
                var prereqConditions = entry.prerequisites.Select(FindPrerequisiteData).ToArray();

                if (conditionData != null && prereqConditions != null && prereqConditions.Length > 0)
                {
                    conditionData.prerequisiteConditions = prereqConditions;
                }
                else
                {
                    Debug.LogError("Error: Can map prerequisite for entry " + entry.condition);
                }
            }
            
            // 3. Load tracking progress and unlock state
            bool demo = false;
            // With demo false this reads the ES3 default settings, which SaveData's ES3.Save also
            // uses. A missing key yields an empty list.
            var conditionSEList = ES3.Load(saveKey, new List<SerializedCondition>(), demo ? new ES3Settings("SaveGameDemo.es3") : ES3Settings.defaultSettings);
            foreach (var condSE in conditionSEList)
            {
                // Top-level records match by condition name. A child record also carries
                // parentConditionName: for child X under parent P, the first search fails, P is
                // found, and X is then looked up among P's children.
                var cond = conditionDatas.Find(x => x.condition.name == condSE.conditionName);
                if (cond == null && condSE.parentConditionName != null)
                {
                    // check if it's child condition
                    cond = conditionDatas.Find(x => x.condition.name == condSE.parentConditionName);
                    if (cond != null && cond.childrenConditionData != null)
                    {
                        cond = Array.Find(cond.childrenConditionData, x => x.condition.name == condSE.conditionName);
                    }
                }
                
                if (cond == null)
                {
                    // deprecated/removed data
                    Debug.LogWarning("[CollectorManager] ConditionData Not Found:" + condSE.conditionName);
                    continue;
                }
                // Restored values overwrite the defaults without marking the data dirty.
                cond.progress = condSE.progress;
                cond.isUnlocked = condSE.unlocked;
            }
        }
        
        public bool IsConditionAcquired(Condition conditionSO)
        {
            // Searches top-level conditions only; an unknown or child condition counts as not
            // acquired.
            var cond = conditionDatas.Find(x => x.condition == conditionSO);
            if (cond == null)
            {
                return false;
            }

            return cond.isUnlocked;
        }

        public void ProcessEvent(CollectorEvent collectorEvent)
        {
            try
            {
                var isUnlockedConditions = new List<ConditionData>();
                // Both checks are needed, because the lookup array is true for types that have no
                // conditions.
                if (_handlerMap.ContainsKey(collectorEvent.eventType) && HasUncompletedCondition(collectorEvent.eventType)) 
                {
                    foreach (var condData in _handlerMap[collectorEvent.eventType])
                    {
                        if (condData.isDisabled)
                        {
                            continue;
                        }
                        if (condData.HasPrerequisite)
                        {
                            // A condition stays frozen, with no progress at all, until every
                            // linked prerequisite is unlocked.
                            if (!condData.prerequisiteConditions.All(condition => condition.isUnlocked))
                            {
                                continue;
                            }
                        }

                        // The handler updates condData's progress; a true result marks the data
                        // dirty, and SaveIfDirty saves it later.
                        if (condData.handlerObject.UpdateProgress(collectorEvent, condData))
                        {
                            condData.isDirty = true;
                        }
                        
                        // Evaluated even when UpdateProgress changed nothing. Already unlocked
                        // conditions still receive progress updates but never unlock a second
                        // time.
                        if(condData.handlerObject.IsConditionMeet(condData) && !condData.isUnlocked)
                        {
                            // Achievement Completed
                            condData.isUnlocked = true;
                            condData.isDirty = true;
                            isUnlockedConditions.Add(condData);
                            // Runs after isUnlocked is set, so the rescan sees this condition as
                            // done.
                            UpdateUncompletedConditionLookupEntry(condData);
                            GrantConditionReward(condData);
                            
                            // Show UI Completed
                            OnShowCompletedAchievement?.Invoke(condData);

                            // Each unlock is saved at once, so several unlocks from one event save
                            // several times.
                            SaveData();
                        }
                    }
                }

                if (isUnlockedConditions.Count > 0)
                {
                    // Steam is notified only after every condition for this event has been
                    // processed.
                    EmitUnlockedConditions(isUnlockedConditions);
                }
            }
            catch (Exception e)
            {
                // Any exception ends processing of this event and logs only the event type.
                // Unlocks made before the exception stay in place and are already saved.
                UnityEngine.Debug.LogError("ProcessEvent exception " + collectorEvent.eventType);
            }
        }
        

        private void GrantConditionReward(ConditionData condData)
        {
            // AddMaterial is called with both amounts when either one is positive.
            if(condData.rewardMaterial1 > 0 || condData.rewardMaterial2 > 0)
            {
                DataManager.Instance.AddMaterial(condData.rewardMaterial1, condData.rewardMaterial2);
            }
        }


        private void EmitUnlockedConditions(List<ConditionData> conds)
        {
            foreach (var condData in conds)
            {
                // Converts the condition name to the Steam achievement ID through I2TermsUtility.
                SteamAchievement.CompleteAchievement(I2TermsUtility.GetAchievementID(condData.condition.name));
            }
        }

        public void SaveIfDirty()
        {
            // Checks only top-level dirty flags.
            if (conditionDatas.Any(x => x.isDirty))
            {
                SaveData();
            }
        }

        private void SaveData()
        {
            // Writes top-level records first. Direct children follow, each tagged with its
            // parent's name so that InitializeConditions can find it again. Example: ten
            // conditions, one combined with three children, give thirteen records. Grandchildren
            // are not written.
            var list = conditionDatas.ConvertAll(x => x.Serialize());
            foreach (var conditionData in conditionDatas)
            {
                // Processed Child ConditionData and add into result list
                if (conditionData.condition.parameters.requireCompleteInSingleRun)
                {
                    // Do not save children for this
                    continue;
                }
                if (conditionData.childrenConditionData != null)
                {
                    // Processed Child ConditionData and add into result list
                    list.AddRange(conditionData.childrenConditionData.Select(x =>
                    {
                        var se = x.Serialize();
                        se.parentConditionName = conditionData.condition.name;
                        return se;
                    }));
                }
            }
            ES3.Save(saveKey, list);
            // Clears dirty flags on top-level data only, since only those flags are ever checked.
            conditionDatas.ForEach(x => x.isDirty = false);
            Debug.Log("AchivementData Saved. " + list.Count);
        }



        #endregion

        #region Debug Utility


        /// <summary>
        /// Unlock All Condition just for test.
        /// </summary>
        public void UnlockAll()
        {
            // Sets progress to the target value and saves. Unlike ProcessEvent, it grants no
            // materials, reports nothing to Steam or the UI, and leaves the event-type lookup
            // unchanged.
            foreach (var conditionData in conditionDatas)
            {
                if (conditionData.isUnlocked)
                {
                    continue;
                }
                
                conditionData.isUnlocked = true;
                conditionData.progress = conditionData.condition.parameters.targetValue;
                conditionData.isDirty = true;
            }
            SaveIfDirty();
        }
        public void UnlockQuest(Condition condition)
        {
            // Matches by Condition reference; already unlocked matches are left untouched.
            foreach (var conditionData in conditionDatas)
            {
                if (conditionData.isUnlocked || conditionData.condition != condition)
                {
                    continue;
                }
                conditionData.isUnlocked = true;
                conditionData.progress = conditionData.condition.parameters.targetValue;
                conditionData.isDirty = true;
            }
            SaveIfDirty();
        }
        public void UnlockQuestByReward(UnlockableScriptableObject character)
        {
            // Unlocks every locked condition that grants this item, not just the first one.
            foreach (var conditionData in conditionDatas)
            {
                if (conditionData.isUnlocked || conditionData.unlockItem != character)
                {
                    continue;
                }
                conditionData.isUnlocked = true;
                conditionData.progress = conditionData.condition.parameters.targetValue;
                conditionData.isDirty = true;
            }
            SaveIfDirty();
        }
        /// <summary>
        /// Clean Progress and Unlock for all conditions.
        /// </summary>
        public void LockAll()
        {
            // Sets unlocked data back to zero progress and saves. The event-type lookup is not
            // refreshed, so types already marked complete stay skipped until Reload.
            foreach (var conditionData in conditionDatas)
            {
                if (!conditionData.isUnlocked)
                {
                    continue;
                }

                conditionData.isUnlocked = false;
                conditionData.progress = 0;
                conditionData.isDirty = true;
            }
            SaveIfDirty();
        }
        
        public bool CheckPrerequisiteUnlockCondition(IConditionData cond)
        {
            // Reads the prerequisites from the manifest rather than the linked
            // prerequisiteConditions: true when there are none, otherwise true only if all of them
            // are acquired. Without a manifest it returns false.
            if (!conditionManifest)
            {
                return false;
            }
            var entry = conditionManifest.list.Find(entry => entry.condition == cond.Condition);
            var prerequsite = entry.prerequisites;
            
            if (prerequsite == null || prerequsite.Length == 0)
            {
                return true;
            }
            
            return prerequsite.All(prerequisite => IsConditionAcquired(prerequisite));
        }
        
        private void CheckDisableConditionOnCharID(ConditionData condData, CharacterID characterID)
        {
            // Every run start sets the flag again, so a condition tied to one character is
            // re-enabled when that character is played. The same rule is applied to every child
            // node.
            if (condData.condition.parameters.requireCharacter && condData.condition.parameters.characterID != characterID)
            {
                condData.isDisabled = true;
            }
            else
            {
                condData.isDisabled = false;
            }

            if ((condData.childrenConditionData?.Length ?? 0) > 0)
            {
                foreach (var conditionData in condData.childrenConditionData)
                {
                    CheckDisableConditionOnCharID(conditionData, characterID);
                }
            }
        }

        /// <summary>
        /// For resolve that certain condigion can only apply for certain character.
        /// EG hazmat sphere.
        /// </summary>
        private void HandleNewRunStart()
        {
            // Needs CurrentCharacterData to be set by the time OnRunStart fires.
            var characterID = TAGameManager.Instance.CurrentCharacterData.characterID;
            foreach (var conditionData in conditionDatas)
            {
                // Dig our children and child's children until leaf.
                CheckDisableConditionOnCharID(conditionData, characterID);
            }
        }

        private void HandleRunTermination()
        {
            foreach (var conditionData in conditionDatas)
            {
                // The NewRun reset lets each handler drop its run-scoped progress.
                conditionData.handlerObject.ResetSessionData(conditionData, ResetSessionConditionDataReason.NewRun);
            }
        }

        /// <summary>
        /// For resolve that certain condigion need to complete during current run.
        /// EG collect ship schematic.
        /// </summary>
        private void HandleNewFloorStart()
        {
            foreach (var conditionData in conditionDatas)
            {
                // Resets floor-scoped progress at each level start.
                conditionData.handlerObject.ResetSessionData(conditionData, ResetSessionConditionDataReason.NewFloor);
            }
        }

        public Type GetTypeOfDataUnlock(UnlockableScriptableObject item)
        {
            return item.GetType();
        }

        /// <summary>
        /// The unlockable as its concrete type; null when it is of another type.
        /// </summary>
        public T GetDataUnlockItem<T>(UnlockableScriptableObject item) where T : class
        {
            return item as T;
        }

        /// <summary>
        /// Query if the item is unlocked.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool IsItemUnlocked(UnlockableScriptableObject item, out bool isReward)
        {
            // The checks run in this order: cheat, null, reward dictionary, inventory item,
            // otherwise unlocked. isReward is true only when the item is found in the reward
            // dictionary.
            isReward = false;
            if (_unlockAllCheat)
            {
                return true;
            }
            if (item == null)
            {
                return false;
            }
            // Check reward list first
            if (_managedUnlockDict.ContainsKey(item))
            {
                isReward = true;
                return _managedUnlockDict[item].isUnlocked;
            }
            // Check inventory data.
            if (item is InventoryItemData data)
            {
                return DataManager.Instance.IsItemUnlocked(data.ItemID);
            }
            // It must unlocked if not part of achievement
            return true;
        }

        public bool IsCharacterUnlocked(CharacterData characterData)
        {
            // Unlike IsItemUnlocked, a character that is neither preunlocked nor a reward counts
            // as locked.
            if (_unlockAllCheat && (int)characterData.characterID < 39)
            {
                return true;
            }

            if (characterDataManifest.preunlockedCharacters.Contains(characterData))
            {
                return true;
            }
            return _managedUnlockDict.ContainsKey(characterData) && _managedUnlockDict[characterData].isUnlocked;
        }

        public bool IsArchetypeUnlocked(CharacterArchetypeData archetypeData)
        {
            // An archetype with no aspects counts as locked.
            return archetypeData.aspects.Any(IsCharacterUnlocked);
        }

        public bool IsFeatureUnlocked(FeatureID feature)
        {
            if(DataManager.Instance != null) {
                // A passive upgrade of level above zero unlocks only Optimisation_Mode; every
                // other feature falls through to the reward lookup.
                foreach (GlobalPassiveUpgrade upgrade in DataManager.Instance.PassiveUpgrades) {
                    if (upgrade.passiveID == PassiveID.PASSIVE_Unlock_OptimisationMode && upgrade.upgradeLevel > 0)
                    {
                        if(feature == FeatureID.Optimisation_Mode)
                        {
                            return true;
                        }
                    }
                }
            }  

            // Checks only FeatureData rewards, and is true when a matching feature's condition is
            // unlocked.
            return _managedUnlockDict.Keys
                .Where(x => x is FeatureData)
                .Select(x => x as FeatureData)
                .Any(x => x.featureID == feature && _managedUnlockDict[x].isUnlocked);
        }


        private void TestEmitEvent(CollectorEventType eventType, int amount)
        {
            // Runs a synthetic event through the full ProcessEvent path, so unlocks, rewards,
            // saving and Steam reporting all happen.
            ProcessEvent(new CollectorEvent { eventType = eventType, value = amount});
        }

        public void ResetData()
        {
            // Clears only the stored copy. In-memory conditions keep their state until Reload, and
            // the next SaveData writes them out again.
            ES3.Save(saveKey, new List<SerializedCondition>());
        }
        
        private void Inspect()
        {
            // Logs top-level conditions only; child data is left out.
            var list = conditionDatas.ConvertAll(x => x.Serialize());
            foreach (var serializedCondition in list)
            {
                Debug.Log(JsonUtility.ToJson(serializedCondition));
            }
        }

        void SetUnlockStatus(UnlockableScriptableObject item, bool isUnlocked)
        {
            // Changes the state only in memory, without marking it dirty. The logged result can
            // still be true because of the cheat or the non-reward default.
            if (_managedUnlockDict.ContainsKey(item))
            {
                _managedUnlockDict[item].isUnlocked = isUnlocked;
            }
            Debug.Log("CheckUnlockStatus of " + item + " -> " + IsItemUnlocked(item, out var _));
        }

        public void TestUICompletedAchievement()
        {
            // A condition indexed under several event types is shown once per type.
            foreach (var value in _handlerMap.Values)
            {
                foreach (var condData in value)
                {
                    OnShowCompletedAchievement?.Invoke(condData);
                }
            }
        }

        public void TestUICompletedAchievementDelay()
        {
            // Schedules ProcessEventTest for each event type at intervals of 0.1 seconds, starting
            // at 0.1; each callback captures its own loop variable.
            Sequence sequence = DOTween.Sequence();
            sequence.AppendCallback(() => Debug.LogError("test"));
            float time = 0.1f;
            foreach (var han in _handlerMap.Keys)
            {
                sequence.InsertCallback(time, () => ProcessEventTest(han));
                time += 0.1f;
            }
        }

        private void TestProcessEvent(CollectorEventType eventType, int value)
        {
            ProcessEvent(new CollectorEvent()
            {
                eventType = eventType,
                value = value
            });
        }
        private void InspectData()
        {
            var evtCount = 0;
            var hanCount = 0;
            var condCOunt = 0;
            // Logs event types whose lists are null, empty or contain nulls, conditions without a
            // handler object and null prerequisites, then the totals.
            foreach (var handler in _handlerMap)
            {
                evtCount++;
                if (handler.Value == null)
                {
                    Debug.Log("No CondData for " + handler.Key);
                }

                var condData = handler.Value;
                if (condData.Count == 0 || condData.Any(x => x == null))
                {
                    Debug.Log("Zero CondData for evt " + handler.Key);
                }
                
                foreach (var conditionData in condData)
                {
                    if (conditionData.handlerObject == null)
                    {
                        Debug.Log("No Handler Obj " + conditionData.condition);
                    }
                    else
                    {
                        hanCount++;
                    }
                    if (conditionData.HasPrerequisite)
                    {
                        if (conditionData.prerequisiteConditions.Any(x => x == null))
                        {
                            Debug.Log("prequisite " + conditionData);
                        }
                        if (!conditionData.prerequisiteConditions.All(condition => condition.isUnlocked))
                        {
                            condCOunt = 0;
                        }
                    }
                }
            }
            Debug.Log("inspect data " + evtCount + " " + hanCount + " " + condCOunt);
        }

        /// <summary>
        /// Simulate those event which require external state change (i.e. weapon equipement).
        /// </summary>
        public void ProcessEventTest(CollectorEventType type)
        {
            // Only the UI callback fires; there is no progress, unlock or save.
            if (_handlerMap.ContainsKey(type))
            {
                foreach (var condData in _handlerMap[type])
                {
                    OnShowCompletedAchievement?.Invoke(condData);
                }
            }
        }
        #endregion
        
        [Header("Test UI Completed Achievement")]
        [SerializeField] private List<Condition> listTest = new List<Condition>();
        /// <summary>
        /// Invoked with the finished ConditionData after its reward is granted and before it is
        /// saved.
        /// </summary>
        public Action<ConditionData> OnShowCompletedAchievement;

        public struct RewardStatus
        {
            public UnlockableScriptableObject item;
            public bool isUnlocked;
            
        }

        public bool HasUncompletedCondition(CollectorEventType eventType)
        {
            // Returns false for types past the end of the lookup array, so ProcessEvent never
            // handles those types.
            var index = (int)eventType;
            if (index >= uncompletedConditions.Length)
            {
                return false;
            }

            return uncompletedConditions[index];
        }


        public void HandleMaterialValueChanged()
        {
            // Sends only material1 as the event value; runs once from Awake and again on every
            // OnChangeMaterialValue.
            ProcessEvent(new CollectorEvent
            {
                eventType = CollectorEventType.MaterialChanged,
                value = DataManager.Instance.GlobalGameData.material1
            });
        }
    }
}
