/*
 * Keeps one persistent copy of the player's saved progress and hands it to the rest of the game
 * through a static instance. Awake loads config assets, restores or wipes a save file that fails
 * to parse, reads every saved value into fields, then applies stored settings and starts enemy
 * asset loading. Each public mutator changes the in-memory field and writes it back to Easy Save
 * at once, so memory and disk stay in step without a separate save call. Material changes, item
 * unlocks, difficulty changes and passive upgrades raise events so listeners can refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX.UI;
using Sirenix.Utilities;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A negative execution order makes this Awake run before components with the default order of
    /// zero, so the static instance and loaded save data exist when their Awake methods read them.
    /// </summary>
    [DefaultExecutionOrder(-102)]
    public class DataManager : MonoBehaviour
    {
        /// <summary>
        /// Supplies the full enemy id list that LoadAssets queues for loading.
        /// </summary>
        [SerializeField] EnemyManifest enemyManifest;
        static DataManager _Instance;
        /// <summary>
        /// Set by callers through SelectedCharacter; it is neither saved nor loaded here.
        /// </summary>
        CharacterData _selectedCharacter;
        DifficultyModifierData _selectedDifficultyModifier;

        GameConfig _gameConfig;
        AssetService _assetService;
        PassiveDataManifest passiveDataManifest;

        /// <summary>
        /// Unlocked items, each stored as its ItemID enum name rather than a number, so an entry is
        /// matched to the enum by name when read back.
        /// </summary>
        List<string> _unlockItems;
        GlobalGameData _globalGameData;
        /// <summary>
        /// Holds at most one entry per characterID, because SaveStarterSelectionData replaces an
        /// existing match instead of adding a second one.
        /// </summary>
        List<StarterSelectionData> _starterSelectionDatas;
        /// <summary>
        /// One entry per characterID; SaveDifficulty only ever raises an entry's maxDifficulty,
        /// never lowers it.
        /// </summary>
        List<DifficultyCharacterData> _difficultyCharacterDatas;
        bool _monolithActivated;
        int _keyGuideCount;
        List<GlobalPassiveUpgrade> _passiveUpgrades;
        InventoryItemManifest _inventoryItemManifest;

        public const int DefaultFPSLimitValue = 60;
        public const bool DefaultFPSLimitEnabled = false;          // Default off
        public const int DefaultVSyncValue = 1;

        // Save game key

        bool _armoryUnlocked = true;
        const string saveGameFileName = "SaveGame.es3";
        const string saveKeyGameData = "gameData";
        const string saveKeyUnlockedItems = "unlockedItems";
        const string saveKeyArmory = "armory";
        const string saveKeyMonolith = "monolith";
        const string saveKeyPassiveUpgrades = "passiveUpgrades";
        const string saveKeyRefundDataPassiveUpgrades = "refundDataPassiveUpgrades";
        const string saveKeyDifficultyCharacter = "characterProgress";
        const string saveKeyStarterSelection = "characterStaterSelection";
        const string saveKeyUnlockStatue = "unlockStatue";
        const string saveKeyKeyGuide = "keyGuide";
        const string saveKeyTotalNumberRun = "totalNumberRun";
        const string saveKeyPlayArmoryCutScene = "hadPlayArmoryCutScene";
        const string saveKeyHadEnterArmory = "hadEnterArmoryRoom";


        public static DataManager Instance => _Instance;
        public CharacterData SelectedCharacter { get => _selectedCharacter; set => _selectedCharacter = value; }
        public bool IsArmoryUnlocked => _armoryUnlocked;
        public bool IsMonolithActivated => _monolithActivated;
        public DifficultyModifierData SelectedDifficultyModifier => _selectedDifficultyModifier;

        public GameConfig GameConfig => _gameConfig;
        public List<GlobalPassiveUpgrade> PassiveUpgrades => _passiveUpgrades;
        public AssetService AssetService => _assetService;
        public GlobalGameData GlobalGameData => _globalGameData;
        public List<StarterSelectionData> StarterSelectionDatas => _starterSelectionDatas;
        public List<DifficultyCharacterData> DifficultyCharacterDatas => _difficultyCharacterDatas;

        public event Action OnChangeMaterialValue;
        public event Action OnUnlockItem;
        public event Action<DifficultyModifierData> OnDifficultyUpdate;
        public Action<PassiveID> eventPassiveUpdated;




        private void OnDestroy()
        {
            // The null-conditional is needed because a duplicate instance returns from Awake
            // before LoadAssets runs, so its _assetService is still null when it is destroyed.
            _assetService?.ReleaseResouces();
        }

        private void Awake()
        {
            Debug.Log($"[DataManager] Awake");

            // Singleton
            if (_Instance == null)
            {
                // The first instance survives scene loads; any later copy destroys itself and
                // returns before touching save data.
                _Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            // The config has to load first, because the log line, InitSteam, InitBackend,
            // IsItemUnlocked and CheckUnlockDifficulty all read it.
            _gameConfig = Resources.Load<GameConfig>("GameConfig");
            _inventoryItemManifest = Resources.Load<InventoryItemManifest>(path: "Manifests/InventoryItemManifest");


            passiveDataManifest = Resources.Load<PassiveDataManifest>("Manifests/PassiveDataManifest"); 

            Debug.Log($"Target {_gameConfig.buildTarget}, Using Armory Manifest {_gameConfig.ArmoryManifest}");


            // Will check whether build target is Steam
            InitSteam();

            // Will check whether build target is using backend
            InitBackend();
            // Runs before LoadData, so a file that fails to parse is restored from backup or
            // deleted before any field is read from it.
            CheckSaveIntegrity();

            LoadData(true);

            //Load Graphic Settings
            UISettingsShowDamageNumber.LoadSaveShowDamageNumber();
            // The settings loaders run after LoadData, so they start from the already checked save
            // file.
            UISettingsGraphics.LoadSaveGraphics();
            UISettingsScreenMode.LoadSaveScreenMode();
            UISettingsResolution.LoadSaveResolution();
            UISettingsVSync.LoadSaveVsync();
            UISettingsFrameRateCap.LoadSaveFrameRateCap();
            UISettingsCameraAngle.LoadSaveCameraAngle();
            LoadAssets();
        }

        void InitBackend()
        {
            // Spawns the backend prefab from Resources only when the config enables it; nothing is
            // created otherwise.
            if (_gameConfig.isUsingBackendService)
            {
                GameObject go = Resources.Load<GameObject>("BackendService");
                Instantiate(go);
            }
        }

        void InitSteam()
        {
            if (_gameConfig.isSteamBuild)
            {
                GameObject go = Resources.Load<GameObject>("SteamManager");
                // The prefab may lack a SteamManager component, so the init check is logged only
                // when GetComponent finds one.
                var steamManager = Instantiate(go).GetComponent<SteamManager>();
                if (steamManager)
                {
                    Debug.Log($"SteamManager initialized? {steamManager.CheckInit()}");
                }
            }
        }

        /// <summary>
        /// Add materials but negative value need to calculate to make it to positive if needed.
        /// </summary>
        public void AddMaterial(int m1, int m2 = 0)
        {
            // Each call rewrites the whole GlobalGameData record to the save, then notifies
            // listeners.
            _globalGameData.material1 += m1;
            _globalGameData.material2 += m2;

            ES3.Save(saveKeyGameData, _globalGameData);
            OnChangeMaterialValue?.Invoke();
            Debug.Log($"Global Game Data => {JsonUtility.ToJson(_globalGameData)}");
        }

        /// <summary>
        /// Subtract materials.
        /// </summary>
        public void SubMaterial(int m1, int m2)
        {
            _globalGameData.material1 -= m1;
            _globalGameData.material2 -= m2;

            // Clamping means overspending stops at zero: material1 of 30 minus 50 gives -20, which
            // becomes 0.
            if (_globalGameData.material1 < 0)
            {
                _globalGameData.material1 = 0;
            }
            if (_globalGameData.material2 < 0)
            {
                _globalGameData.material2 = 0;
            }

            ES3.Save(saveKeyGameData, _globalGameData);
            OnChangeMaterialValue?.Invoke();
            Debug.Log($"Global Game Data => {JsonUtility.ToJson(_globalGameData)}");
        }

        public bool CheckConditionMaterial(int material1, int material2)
        {
            // Both amounts must be met, and equal values pass: 100 held against a cost of 100
            // returns true.
            return _globalGameData.material1 >= material1 && _globalGameData.material2 >= material2;
        }

        public void UnlockItem(ItemID itemID)
        {
            // Returns early when the item is never locked or already listed, so each name is
            // stored at most once.
            if (IsItemUnlocked(itemID)) return;

            var itemName = itemID.ToString();
            _unlockItems.Add(itemName);
            ES3.Save(saveKeyUnlockedItems, _unlockItems);

            OnUnlockItem?.Invoke();
            Debug.Log($"Unlock Item {itemID}");
        }

        public void SaveDifficulty(DifficultyCharacterData data)
        {
            // -1 means this character has no stored record yet.
            int index = _difficultyCharacterDatas.FindIndex(x => x.characterID == data.characterID);

            if (index == -1)
            {
                // Called before the list changes, so CheckUnlockDifficulty compares against the
                // highest difficulty stored before this save.
                CheckUnlockDifficulty((int)data.maxDifficulty);
                _difficultyCharacterDatas.Add(data);
                ES3.Save(saveKeyDifficultyCharacter, _difficultyCharacterDatas);
            }
            else if (_difficultyCharacterDatas[index].maxDifficulty < data.maxDifficulty)
            {
                CheckUnlockDifficulty((int)data.maxDifficulty);
                _difficultyCharacterDatas[index] = data;
                ES3.Save(saveKeyDifficultyCharacter, _difficultyCharacterDatas);
                Debug.Log($"Difficulty {data.characterID} {data.maxDifficulty}");
            }
        }

        public void CheckUnlockDifficulty(int maxDifficulty)
        {
            // Finds the highest maxDifficulty across all stored characters, or 0 when none are
            // stored.
            int max = 0;
            if (_difficultyCharacterDatas != null && _difficultyCharacterDatas.Count > 0)
            {
                foreach (var item in _difficultyCharacterDatas)
                {
                    if ((int)item.maxDifficulty > max)
                    {
                        max = (int)item.maxDifficulty;
                    }
                }
            }

            bool unlockDiff = maxDifficulty > max;

            // When the new value is one above the config's maxDifficulty, the method logs and
            // returns without setting the flag. With a config max of 5, a value of 6 stops here,
            // while 3 against a stored max of 2 sets UnlockDiff.
            if (maxDifficulty - 1 == (int)_gameConfig.maxDifficulty)
            {
                Debug.Log((DifficultyID)(maxDifficulty - 1));
                return;
            }


            if (unlockDiff)
            {
                // A PlayerPrefs flag, kept apart from the Easy Save data, marking that a higher
                // difficulty than any stored one was reached.
                PlayerPrefs.SetInt("UnlockDiff", 1);
                PlayerPrefs.Save();
            }
        }

        public void SaveStarterSelectionData(StarterSelectionData data)
        {
            // Adds a record for a new character or overwrites the existing one; either way the
            // whole list is saved.
            int index = _starterSelectionDatas.FindIndex(x => x.characterID == data.characterID);

            if (index == -1)
            {
                _starterSelectionDatas.Add(data);
                ES3.Save(saveKeyStarterSelection, _starterSelectionDatas);
            }
            else
            {
                _starterSelectionDatas[index] = data;
                ES3.Save(saveKeyStarterSelection, _starterSelectionDatas);
                Debug.Log($"Difficulty {data.characterID} {data.weaponID} {data.itemID}");
            }
        }

        public bool IsItemUnlocked(ItemID itemID)
        {
            // Only items in the armory manifest's lock list need an unlock record; any other item
            // counts as unlocked.
            var isLocked = _gameConfig.ArmoryManifest.lockItems.Any(itemLock => itemLock.itemID == itemID);
            if (isLocked)
            {
                var itemName = itemID.ToString();
                return _unlockItems.Contains(itemName);
            }
            else
            {
                return true;
            }
        }

        public List<ItemID> GetAllItemUnlock()
        {
            List<ItemID> listItemID = new List<ItemID>();
            // Builds the result in two passes: first the stored names that still parse to an
            // ItemID, then every manifest item not in the lock list, skipping ids already added.
            if (_unlockItems.Count > 0)
            {
                foreach (var item in _unlockItems)
                {
                    // A placeholder only; TryParse overwrites it, and a name that fails to parse
                    // is skipped.
                    var itemId = ItemID.Test;
                    if (Enum.TryParse(item, out itemId))
                    {
                        if (!listItemID.Contains(itemId))
                        {
                            listItemID.Add(itemId);
                        }
                    }
                }
            }
            foreach (var item in _inventoryItemManifest.items)
            {
                if (!listItemID.Contains(item.ItemID))
                {
                    // A locked item enters the result only through the first pass, that is, only
                    // when it has been unlocked.
                    if (!_gameConfig.ArmoryManifest.lockItems.Any(lockItem => lockItem.itemID == item.ItemID))
                    {
                        listItemID.Add(item.ItemID);
                    }
                }
            }

            return listItemID;
        }

        public List<ItemID> GetAllItemUnlock(ItemTag itemTag)
        {
            List<ItemID> data = new List<ItemID>();
            // Unlike the untagged overload, this returns only items from the stored unlock list;
            // never-locked items with the tag are left out.
            foreach (var itemName in _unlockItems)
            {
                // Like the overload without a tag, this skips a stored name that no longer
                // matches an ItemID member.
                if (!Enum.TryParse(itemName, out ItemID itemId)) continue;
                // Keeps the id when at least one manifest item has both this id and the tag.
                if (_inventoryItemManifest.items.FindAll(item => item.HasTag(itemTag) && item.ItemID == itemId).Count > 0)
                {
                    data.Add(itemId);
                }
            }
            return data;
        }

        public void ResetDataItemUnlock()
        {
            _unlockItems.Clear();
            ES3.Save(saveKeyUnlockedItems, _unlockItems);
        }

        void LoadAssets()
        {
            _assetService = new AssetService();

            // Collecting the ids in a HashSet means each enemy id is queued only once.
            var loadTarget = new HashSet<EnemyID>();
            var enemyIDs = enemyManifest.GetAllEnemyIDs();
            loadTarget.AddRange(enemyIDs);

            _assetService.LoadEnemyAssets(enemyManifest, loadTarget);
            // Loading starts only after every enemy id has been queued.
            _assetService.StartLoading();
        }

        public bool TryUnlockArmory()
        {
            // The field starts as true, so this returns true without spending anything while it
            // stays set.
            if (_armoryUnlocked)
            {
                return true;
            }

            // Unlocking costs one material2; the > 0 check keeps AddMaterial(0, -1) from pushing
            // the count below zero.
            if (_globalGameData.material2 > 0)
            {
                _armoryUnlocked = true;
                AddMaterial(0, -1);
                ES3.Save(saveKeyArmory, true);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void ActivateMonolith()
        {
            // Returns early once activated, so the save is written only on the first activation.
            if (_monolithActivated)
            {
                return;
            }
            _monolithActivated = true;
            ES3.Save(saveKeyMonolith, true);
        }

        public int KeyGuideCount
        {
            get => _keyGuideCount;
            set
            {
                // Every assignment writes to the save at once, even when the value has not
                // changed.
                _keyGuideCount = value;
                ES3.Save(saveKeyKeyGuide, _keyGuideCount);
            }
        }

        void LoadData(bool migrate)
        {
            try
            {
                // Each ES3.Load returns the given default when its key is missing, so a fresh save
                // yields empty data instead of an exception.
                _globalGameData = ES3.Load(saveKeyGameData, new GlobalGameData());
                _monolithActivated = ES3.Load(saveKeyMonolith, false);

                _passiveUpgrades = ES3.Load(saveKeyPassiveUpgrades, new List<GlobalPassiveUpgrade>());
                _keyGuideCount = ES3.Load(saveKeyKeyGuide, 0);
            }
            catch (Exception e)
            {
                // An exception in any of these loads resets all three fields, including values
                // already read before the failure; _keyGuideCount keeps whatever it held at that
                // point.
                _globalGameData = new GlobalGameData();
                _monolithActivated = false;
                _passiveUpgrades = new List<GlobalPassiveUpgrade>();
                Debug.LogError($"DataManager LoadData exception {e}");
            }
            // Each loader has its own try block, so one bad key does not stop the others from
            // loading.
            LoadUnlockItem();
            LoadDifficultyCharacterData();
            LoadCharacterStarterSelection();
        }

        void LoadUnlockItem()
        {
            try
            {
                _unlockItems = ES3.Load<List<string>>(saveKeyUnlockedItems, new List<string>());
            }
            catch (Exception e)
            {
                _unlockItems = new List<string>();
                Debug.LogError($"DataManager loadUnlockedItem exception {e}");
            }
        }

        void LoadDifficultyCharacterData()
        {
            try
            {
                _difficultyCharacterDatas = ES3.Load<List<DifficultyCharacterData>>(saveKeyDifficultyCharacter, new List<DifficultyCharacterData>());
            }
            catch (Exception e)
            {
                _difficultyCharacterDatas = new List<DifficultyCharacterData>();
                Debug.LogError($"DataManager LoadDifficultyCharacterData exception {e}");
            }
        }

        void LoadCharacterStarterSelection()
        {
            try
            {
                _starterSelectionDatas = ES3.Load<List<StarterSelectionData>>(saveKeyStarterSelection, new List<StarterSelectionData>());
            }
            catch (Exception e)
            {
                _starterSelectionDatas = new List<StarterSelectionData>();
                Debug.LogError($"DataManager LoadDifficultyCharacterData exception {e}");
            }
        }

        /// <summary>
        /// Returns the negation of HadPlayedUnlockStatue and reads from the save on every call;
        /// nothing is cached.
        /// </summary>
        public bool CanPlayUnlockStatue()
        {
            var hadPlayed = ES3.Load(saveKeyUnlockStatue, false);
            if (hadPlayed)
            {
                return false;
            }
            return true;
        }

        public bool HadPlayedUnlockStatue()
        {
            return ES3.Load(saveKeyUnlockStatue, false);
        }

        public void SaveKeyUnlockedStatue(bool unlocked)
        {
            ES3.Save(saveKeyUnlockStatue, unlocked);
        }

        public int GetTotalNumberRun()
        {
            return ES3.Load(saveKeyTotalNumberRun, 0);
        }

        public void SaveKeyTotalNumberRun(int number)
        {
            // Adds to the stored total rather than replacing it: a stored 3 and number 1 save 4.
            int totalRun = GetTotalNumberRun() + number;
            ES3.Save(saveKeyTotalNumberRun, totalRun);
        }

        public bool HadEnterArmoryRoom()
        {
            return ES3.Load(saveKeyHadEnterArmory, false);
        }
        public void SaveKeyHadEnterArmoryRoom(bool hadEnter)
        {
            ES3.Save(saveKeyHadEnterArmory, hadEnter);
        }

        public bool CanPlayArmoryCutScene()
        {
            // Once the armory room has been entered the cutscene is never offered; otherwise it
            // needs at least one completed run and no earlier playback.
            if (HadEnterArmoryRoom())
            {
                return false;
            }

            if (GetTotalNumberRun() >= 1 && !HadPlayArmoryCutScene())
            {
                return true;
            }
            return false;
        }

        public bool HadPlayArmoryCutScene()
        {
            return ES3.Load(saveKeyPlayArmoryCutScene, false);
        }

        public void SaveKeyPlayArmoryCutScene(bool hadPlay)
        {
            ES3.Save(saveKeyPlayArmoryCutScene, hadPlay);
        }

        public void UpdateDifficultyModifier(DifficultyModifierData difficultyModifierData = null, bool isShowHUD = true)
        {
            // The modifier is stored even when the HUD is hidden; isShowHUD only controls whether
            // listeners are told. A null argument clears the selection.
            _selectedDifficultyModifier = difficultyModifierData;
            if (!isShowHUD)
            {
                return;
            }
            OnDifficultyUpdate?.Invoke(difficultyModifierData);
        }

        public void ResetUnlockedItem()
        {
            _unlockItems.Clear();
            ES3.Save(saveKeyUnlockedItems, _unlockItems);
        }
        public void ResetSaveDifficulty()
        {
            _difficultyCharacterDatas.Clear();
            // Resetting difficulty progress also clears every character's starter selection.
            ResetStarterSelectionData();
            ES3.Save(saveKeyDifficultyCharacter, _difficultyCharacterDatas);
        }

        //-------------------------------- Passive ---------------------------------//
        #region Passives

        public void UpgradePassive(PassiveID pid)
        {
            // Unknown passives are ignored before any gold is checked or spent.
            PassiveData data = passiveDataManifest.GetData(pid);
            if (data == null)
            {
                return;
            }

            GlobalPassiveUpgrade passiveUpgrade = _passiveUpgrades.Find(x => x.passiveID == pid);

            // Returns -1 for a maxed passive, which never exceeds a non-negative material1, so a
            // maxed passive gets past this check and is stopped by the maxLevel check below.
            int price = GetUpgradePrice(pid); // This is price should be paid
            if (price > _globalGameData.material1)
            {
                Debug.Log("Not enough gold to upgrade.");
                return;
            }

            // A first purchase creates level 1 at the price of level 1; later purchases raise the
            // level by one. Either path charges material1, saves the game data and the passive
            // list, then raises the event.
            if (passiveUpgrade == null)
            {
                GlobalPassiveUpgrade newUpgrade = new GlobalPassiveUpgrade { passiveID = pid, upgradeLevel = 1 };
                _passiveUpgrades.Add(newUpgrade);

                SubMaterial(price, 0);

                SavePassives();
                eventPassiveUpdated?.Invoke(pid);
            }
            else
            {
                if (passiveUpgrade.upgradeLevel >= data.maxLevel)
                {
                    Debug.Log($"Passive {pid} is maxed");
                    return;
                }

                passiveUpgrade.upgradeLevel++;

                SubMaterial(price, 0);

                SavePassives();
                eventPassiveUpdated?.Invoke(pid);
            }

        }

        public int GetUpgradePrice(PassiveID pid)
        {
            PassiveData data = passiveDataManifest.GetData(pid);
            if (data == null)
            {
                return -1;
            }

            // The price is always for the next level: a passive at level 2 is priced with
            // GetUpgradePrice(3), and one not yet bought with GetUpgradePrice(1).
            var upgrade = _passiveUpgrades.Find(x => x.passiveID == pid);

            if (upgrade != null)
            {
                // -1 marks a passive that cannot be bought, whether it is maxed or has no data.
                if (upgrade.upgradeLevel >= data.maxLevel) return -1;

                return data.GetUpgradePrice(upgrade.upgradeLevel + 1);
            }

            return data.GetUpgradePrice(1);
        }

        public void RefundUpgradePassive()
        {
            int data = 0;
            // Adds up each owned passive's refund for its current level and credits the total as
            // material1 before every upgrade is wiped.
            foreach (var item in _passiveUpgrades)
            {
                PassiveData data1 = passiveDataManifest.GetData(item.passiveID);
                if (data1 != null)
                {
                    data += data1.GetPriceRefund(item.upgradeLevel);
                }
            }
            AddMaterial(data, 0);
            ResetUpgradePassive();
        }

        public void ResetUpgradePassive()
        {
            foreach (var item in _passiveUpgrades)
            {
                // Levels are set to 0 and events fire before the list is cleared, so a listener
                // that reads a level during the event sees 0.
                item.upgradeLevel = 0;
                eventPassiveUpdated?.Invoke(item.passiveID);
            }
            _passiveUpgrades.Clear();
            ES3.Save(saveKeyPassiveUpgrades, new List<GlobalPassiveUpgrade>());
        }

        public int GetCurrentUpgradeLevel(PassiveID pid)
        {
            var upgrade = _passiveUpgrades.Find(x => x.passiveID == pid);
            if (upgrade != null)
            {
                return upgrade.upgradeLevel;
            }
            return 0;
        }

        public float GetCurrentUpgradeValue(PassiveID pid)
        {
            PassiveData data = passiveDataManifest.GetData(pid);
            if (data == null)
            {
                // Shouldn't reach here if data is setup correctly.
                return 0;
            }

            // A passive never bought is asked for its level 0 value.
            return data.GetValuePassive(GetCurrentUpgradeLevel(pid), false);
        }

        void SavePassives()
        {
            ES3.Save(saveKeyPassiveUpgrades, _passiveUpgrades);
        }

        #endregion

        public bool TryGetDifficultyCharacterData(CharacterID characterID, out DifficultyCharacterData data)
        {
            int index = _difficultyCharacterDatas.FindIndex(x => x.characterID == characterID);
            if (index == -1)
            {
                // When no record exists, data is filled with a placeholder whose characterID is
                // INVALID and false is returned.
                data = new DifficultyCharacterData { characterID = CharacterID.INVALID };
                return false;
            }
            else
            {
                data = _difficultyCharacterDatas[index];
                return true;
            }
        }

        public bool TryGetStarterSelectionData(CharacterID characterID, out StarterSelectionData data)
        {
            int index = _starterSelectionDatas.FindIndex(x => x.characterID == characterID);
            if (index == -1)
            {
                // The placeholder uses INVALID for the character and ItemID.Test for both the item
                // and the weapon.
                data = new StarterSelectionData { characterID = CharacterID.INVALID, itemID = ItemID.Test, weaponID = ItemID.Test };
                return false;
            }
            else
            {
                data = _starterSelectionDatas[index];
                return true;
            }
        }

        public void ResetStarterSelectionData()
        {
            _starterSelectionDatas.Clear();
            ES3.Save(saveKeyStarterSelection, new List<StarterSelectionData>());
        }

        void CheckSaveIntegrity()
        {
            // Check for corrupt save data
            try
            {
                // Reading any key parses the save file, so a file that fails to parse throws
                // FormatException here; other exception types are not caught in this method.
                int keyValue = ES3.Load<int>("CorruptCheck", 0);
                Debug.Log("CheckSaveIntegrity: OK");
            }
            catch (FormatException)
            {
                Debug.Log("CheckSaveIntegrity: Failed");

                // Tries the backup first; only when restoring fails is the file deleted, after
                // which LoadData starts from every default.
                bool success = ES3.RestoreBackup(new ES3Settings());
                Debug.Log("CheckSaveIntegrity - Restore backup, success? " + success);

                if (!success)
                {
                    ES3.DeleteFile(new ES3Settings());
                    Debug.Log("CheckSaveIntegrity - Reset All Data");
                }
            }
        }

        public void CreateBackupSave()
        {
            // A failed backup is logged and swallowed, so the caller continues normally.
            try
            {
                ES3.CreateBackup(); // CheckSaveIntegrity Already handle special case when backup called.
            }
            catch (Exception)
            {
                Debug.Log("Can't create backup save ");
            }
        }

    }
}
