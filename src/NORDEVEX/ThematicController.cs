/*
 * Picks a theme for a generated map and applies it in stages. InitThematic rolls color, floor,
 * wall and railing theme IDs from the profile's chance lists with one seeded generator and writes
 * the color theme's UV shift into a material cloned in Initialialize. ApplyTheme swaps piece data
 * inside instantiated copies of the configured map data, may roll and apply a ThematicEvent, and
 * keeps the patched config. The ProcessMapObject and ProcessProp callbacks then hide some railing
 * columns and move themed objects onto the shared material. Each stage uses state set by the one
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDEVEX;
using DuloGames.UI;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
/// <summary>
/// Exposes one column child of a railing prefab so ThematicController can hide it.
/// </summary>
public class Railing : MonoBehaviour
{
    [SerializeField] Transform column1;

    public Transform Column => column1;
}

/// <summary>
/// One theme's replacement pieces; entries are looked up by themeID with List.Find, so only the
/// first entry for an ID is ever used.
/// </summary>
[Serializable]
public class ThematicMapData
{
    public MapThemeID themeID;
    public MapPiecesData patchData;
    /// <summary>
    /// Used for extra maps in place of patchData when assigned; null falls back to patchData.
    /// </summary>
    public MapPiecesData patchDataLOD1;
    /// <summary>
    /// Passed to RGUtility.Chancef when deciding whether a railing column away from the room
    /// corners stays visible; only railingData entries are read for it.
    /// </summary>
    public float minorChanceA;
    /// <summary>
    /// When set on a wall entry, ApplyTheme rewrites only the pieces listed in pathTargets on the
    /// matching extra maps.
    /// </summary>
    public bool concisePatch;
    public List<MapPatchTarget> pathTargets;
}
[Serializable]
public class ThematicColorData
{
    public MapThemeID themeID;
    /// <summary>
    /// Written to the material's _UVShift vector as (x, y, 0, 0).
    /// </summary>
    public Vector2 uvShift;
}
[CreateAssetMenu(menuName = "Database/ThematicProfile")]
public class ThematicProfile : ScriptableObject
{
    /// <summary>
    /// Each chance list feeds one roll in ThematicController, and the Patch Data lists are then
    /// searched for the rolled ID.
    /// </summary>
    [Header("Rules")]
    public List<ThematicChance> floorChances;
    public List<ThematicChance> wallChances;
    public List<ThematicChance> railingChances;
    public List<ThematicChance> colorThemeChances;
    public List<ThematicEventChance> thematicEventChances;

    [Header("Patch Data")]
    public List<ThematicMapData> floorData;
    public List<ThematicMapData> wallData;
    public List<ThematicMapData> railingData;
    public List<ThematicColorData> colorData;
}

public class ThematicController : MonoBehaviour, IMapGeneratorHandler
{
    [SerializeField] ThematicProfile thematicProfile;
    [SerializeField] Material       mapMaterial;

    /// <summary>
    /// MapThemeID.Default means the category is left unchanged by ApplyTheme and the Process
    /// callbacks.
    /// </summary>
    MapThemeID _colorThemeID;
    MapThemeID _floorThemeID;
    MapThemeID _wallThemeID;
    MapThemeID _railingThemeID;

    /// <summary>
    /// One seeded generator shared by every theme roll and the event roll.
    /// </summary>
    URandom     _rand;
    /// <summary>
    /// Per-instance clone of mapMaterial, so setting _UVShift does not edit the material asset;
    /// destroyed in OnDestroy.
    /// </summary>
    Material    _sharedMaterial;

    IMapGenerator       _mapGenerator;
    /// <summary>
    /// Copy of the last patched config, read by MapCorners; it stays default until ApplyTheme gets
    /// past its early return.
    /// </summary>
    MapConfig           _mapConfig;

    public Material SharedMaterial => _sharedMaterial;

    public void Initialialize()
    {
        // InitThematic writes into _sharedMaterial, so this clone must exist before it runs.
        _sharedMaterial = Instantiate(mapMaterial);

        // Registers this object as handler with the map generator and the spawn prop manager
        // resolved from the shared container.
        _mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
        _mapGenerator.SetHandler(this);
        
        var spawnPropManager = CoreLifetimeScope.SharedContainer.Resolve<ISpawnPropManager>();
        spawnPropManager.AddHandler(this);
    }

    public void InitThematic()  
    {
        // The rolls draw from one generator in this order, so reordering them changes which draw
        // each category receives.
        _rand               = URandom.CreateSeeded();
        _colorThemeID       = RollThemeID(thematicProfile.colorThemeChances);
        _floorThemeID       = RollThemeID(thematicProfile.floorChances);
        _wallThemeID        = RollThemeID(thematicProfile.wallChances);
        _railingThemeID     = RollThemeID(thematicProfile.railingChances);

        Debug.Log($"Thematic Initialize = color {_colorThemeID} _floor {_floorThemeID} _wall {_wallThemeID}");

        // The color entry with the rolled ID supplies the UV shift seen by every object later
        // moved onto the shared material.
        var colorData = thematicProfile.colorData.Find(x => x.themeID == _colorThemeID);
        _sharedMaterial.SetVector("_UVShift", new Vector4(colorData.uvShift.x, colorData.uvShift.y, 0, 0));
    }

    private MapThemeID RollThemeID(List<ThematicChance> chances)
    {
        // Each profile entry adds its chance and ID to a fresh table before a single roll with the
        // shared generator.
        var table = new ChancefTable<MapThemeID>();
        foreach (var p in chances)
        {
            table.AddRange(p.chance, p.themeID);
        }
        var themeID = table.RollWithinMaxRange(_rand);
        return themeID;
    }

    private ThematicEvent RollThemeEvent()
    {
        // Returns null when the profile lists no events or TryRoll fails, and ApplyTheme then
        // applies no event.
        var entries = thematicProfile.thematicEventChances;
        if (entries.Count == 0)
        {
            return null;
        }

        var table = new ChancefTable<ThematicEvent>();
        foreach (var p in entries)
        {
            table.AddRange(p.chance, p.thematicEvent);
        }

        if (table.TryRoll(_rand, null, out ThematicEvent evt) == false)
        {
            return null;
        }

        return evt;
    }

    public void ApplyTheme(ref MapConfig mapConfig)
    {  
        // Replaces one piece in target with the patch data's piece of the same ID; the old entry
        // is removed and the new one appended, so the piece moves to the end of the list. If
        // either list lacks the ID, only a warning is logged and target is left as is.
        void Patch(PieceID pieceID, MapPiecesData target, MapPiecesData patchData)
        {
            int targetPieceIndex = target.mapPiecesData.FindIndex(x => x.pieceID == pieceID);
            int patchDataPieceIndex = patchData.mapPiecesData.FindIndex(x => x.pieceID == pieceID);

            if (targetPieceIndex != -1 && patchDataPieceIndex != -1)
            {
                target.mapPiecesData.RemoveAt(targetPieceIndex);
                target.mapPiecesData.Add(patchData.mapPiecesData[patchDataPieceIndex]);
            }
            else
            {
                Debug.LogWarning("Patch piece failure " + pieceID.ToString());
            }
        }

        // With no floor, wall or railing theme, mapConfig is left unchanged and no event is
        // rolled, even when a color theme was picked.
        if (_floorThemeID == 0 && _wallThemeID == 0 && _railingThemeID == 0)
        {
            return;
        }

        // Main and extra map data are instantiated so the patches below edit copies rather than
        // the assets mapConfig points to.
        var patchedMapData                  = Instantiate(mapConfig.mapData);
        patchedMapData.mainMapData          = Instantiate(mapConfig.mapData.mainMapData);
        patchedMapData.extraMapDatas        = new List<EnvironmentMapData>();
        
        var mapDataList                     = new List<MapPiecesData>();

        // Each extra entry is read, given its own instantiated map data, stored back at its index
        // and also gathered into mapDataList for the floor patch.
        patchedMapData.extraMapDatas.AddRange(mapConfig.mapData.extraMapDatas);
        for (int i = 0; i < patchedMapData.extraMapDatas.Count; i ++)
        {
            var extraMapData = patchedMapData.extraMapDatas[i];
            extraMapData.extraMapData = Instantiate(extraMapData.extraMapData);
            patchedMapData.extraMapDatas[i] = extraMapData;

            mapDataList.Add(extraMapData.extraMapData);
        }

        // 바닥 패치
        if (_floorThemeID != MapThemeID.Default)
        {
            // The main map takes the full patch data; extra maps take patchDataLOD1 when assigned.
            var floorData   = thematicProfile.floorData.Find(x => x.themeID == _floorThemeID);
            Patch(PieceID.Floor, patchedMapData.mainMapData, floorData.patchData);
            foreach (var mapData in mapDataList)
            {
                var target = floorData.patchDataLOD1 != null ? floorData.patchDataLOD1 : floorData.patchData;
                Patch(PieceID.Floor, mapData, target);    
            }
        }

        // 난간 패치
        if (_railingThemeID != MapThemeID.Default)
        {
            // Only the main map's three railing pieces are patched; extra maps keep their
            // railings.
            var railingData = thematicProfile.railingData.Find(x => x.themeID == _railingThemeID);
            Patch(PieceID.RailingVerticalX, patchedMapData.mainMapData, railingData.patchData);
            Patch(PieceID.RailingVerticalY, patchedMapData.mainMapData, railingData.patchData);
            Patch(PieceID.Railing, patchedMapData.mainMapData, railingData.patchData);   
        }

        // 벽 패치
        if (_wallThemeID != MapThemeID.Default)
        {
            var wallData = thematicProfile.wallData.Find(x => x.themeID == _wallThemeID);
            {
                // The main Wall piece is replaced only if the theme's patch data has a Wall entry.
                int mainWallIndex = wallData.patchData.mapPiecesData.FindIndex(x => x.pieceID == PieceID.Wall);
                if (mainWallIndex != -1)
                {
                    int targetIndex = patchedMapData.mainMapData.mapPiecesData.FindIndex(x => x.pieceID == PieceID.Wall);
                    patchedMapData.mainMapData.mapPiecesData.RemoveAt(targetIndex);
                    patchedMapData.mainMapData.mapPiecesData.Add(wallData.patchData.mapPiecesData[mainWallIndex]);
                }   
            }

            // 타켓만 벽 데이터로 패치하고 LOD1 데이터를 사용한다
            if (wallData.concisePatch)
            {
                // Source pieces come from the first entry of mapPiecesData in the LOD1 data, or in
                // patchData when no LOD1 data is set.
                var mapData = wallData.patchDataLOD1 != null ? wallData.patchDataLOD1 : wallData.patchData;

                foreach (var patchTargetDesc in wallData.pathTargets)
                {
                    // Each target names an extra map by side; a missing side or piece ID is logged
                    // as an error and skipped.
                    int targetIndex = patchedMapData.extraMapDatas.FindIndex(x => x.side == patchTargetDesc.targetPosition);
                    if (targetIndex != -1)
                    {
                        var targetEnvMapData = patchedMapData.extraMapDatas[targetIndex];
                        var targetMapData = targetEnvMapData.extraMapData;
                        
                        foreach (var targetPieceID in patchTargetDesc.patchIds)
                        {
                            int targetPieceIndex = targetMapData.mapPiecesData.FindIndex(x => x.pieceID == targetPieceID);
                            if (targetPieceIndex != -1)
                            {
                                // Theme 데이터의 위치 오버라이드
                                if (targetMapData.mapPiecesData[targetPieceIndex].prefabsDataSet.Count > 0 &&
                                    targetMapData.mapPiecesData[targetPieceIndex].prefabsDataSet[0].piecesPrefabData.Count > 0)
                                {
                                    // Reached only when the piece's first prefab set holds a
                                    // prefab; otherwise the piece is left untouched. The first
                                    // prefab's offsets and the largest numbersHeight across all
                                    // its sets are kept, so heights 2 and 5 give 5.
                                    var pos = targetMapData.mapPiecesData[targetPieceIndex].prefabsDataSet[0].piecesPrefabData[0].offsetPosition;
                                    var rot = targetMapData.mapPiecesData[targetPieceIndex].prefabsDataSet[0].piecesPrefabData[0].offsetRotate;
                                    var maxHeight = targetMapData.mapPiecesData[targetPieceIndex].prefabsDataSet.ConvertAll(x => x.numbersHeight).Max();

                                    // The piece is rebuilt empty, which also drops its decor sets,
                                    // and then filled with every prefab set of the theme's first
                                    // piece.
                                    targetMapData.mapPiecesData[targetPieceIndex] = new PieceData
                                    {
                                        pieceID = targetPieceID,
                                        prefabsDataSet = new List<PiecePrefabDataSet>(),
                                        decorPrefabsDataSet = new List<PieceDecorPrefabDataSet>(),
                                    };

                                    foreach (var prefabs in mapData.mapPiecesData[0].prefabsDataSet)
                                    {
                                        // Each copied set gets the kept height, and each prefab in
                                        // it the kept offset position and rotation, so theme walls
                                        // take the place of the replaced ones.
                                        var newDataSet = prefabs;
                                        newDataSet.numbersHeight = maxHeight;
                                        newDataSet.piecesPrefabData = new List<PiecePrefabData>();
                                        for (int i = 0; i < prefabs.piecesPrefabData.Count; i++)
                                        {
                                            var piecePrefabData = prefabs.piecesPrefabData[i];
                                            piecePrefabData.offsetPosition = pos;
                                            piecePrefabData.offsetRotate = rot;
                                            newDataSet.piecesPrefabData.Add(piecePrefabData);
                                        }
                                        targetMapData.mapPiecesData[targetPieceIndex].prefabsDataSet.Add(newDataSet);
                                    }
                                }
                            }
                            else
                            {
                                Debug.LogError("concisePatch Error: Not found patch target pieceID " + targetPieceID.ToString());
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("concisePatch Error: Not found patch target " + patchTargetDesc.targetPosition.ToString());
                    }
                }
            }
        }

        // The event is rolled only after all patches and is applied to the patched data.
        var rolledEvent = RollThemeEvent();
        if (rolledEvent != null)
        {
            Debug.Log($"Rolled Event {rolledEvent?.ToString()}");
            rolledEvent.ApplyEvent(patchedMapData);
        }

        // mapConfig is passed by ref, so the caller sees the patched data; the stored copy gives
        // MapCorners the room offset and size.
        mapConfig.mapData = patchedMapData;
        _mapConfig = mapConfig;
    }

    public void ProcessMapObject(GameObject gameObject, in MajorPiece majorPiece)
    {
        // Railing columns are handled before, and independently of, the color theme.
        if (majorPiece.pieceID == PieceID.RailingVerticalY || 
            majorPiece.pieceID == PieceID.RailingVerticalX ||
            majorPiece.pieceID == PieceID.Railing)
        {
            var railing = gameObject.GetComponent<Railing>();
            if (railing != null && railing.Column != null)
            {
                ConfigureRailingVisibility(railing);
            }
        }

        // 색상 변경
        if (_colorThemeID != MapThemeID.Default)
        {
            // Walls and railings swap every child renderer, while props and floor pieces swap only
            // the first renderer found.
            if (majorPiece.pieceID == PieceID.Wall || 
                majorPiece.pieceID == PieceID.RailingVerticalY || 
                majorPiece.pieceID == PieceID.RailingVerticalX ||
                majorPiece.pieceID == PieceID.Railing)
            {
                var renderers = gameObject.GetComponentsInChildren<Renderer>();
                foreach(var renderer in renderers)
                {
                    renderer.sharedMaterial = _sharedMaterial;
                }
            }
        }
    }
    
    private IEnumerable<Vector3> MapCorners()
    {
        // Corners run offset, +x, +x+z, +z, with roomSize.y along z. Example: offset (0,0,0) and
        // roomSize (10,8) give (0,0,0), (10,0,0), (10,0,8) and (0,0,8).
        Vector3 pos = _mapConfig.offsetPosition.ToPinnedY();
        yield return pos;
        yield return pos + new Vector3(_mapConfig.roomSize.x, 0, 0);
        yield return pos + new Vector3(_mapConfig.roomSize.x, 0, _mapConfig.roomSize.y);
        yield return pos + new Vector3(0, 0, _mapConfig.roomSize.y);
    }
    
    private void ConfigureRailingVisibility(Railing railing)
    {
        Vector3 colPos = railing.Column.transform.position.ToPinnedY();
        
        // A column within 2 units of a corner is always kept; in the example, a column at
        // (9,0,7.5) is about 1.1 from (10,0,8) and stays. Other columns are deactivated when
        // RGUtility.Chancef returns false for minorChanceA, which is 1 when no railing data
        // matches the theme.
        if (MapCorners().Any(x => Vector3.Distance(x, colPos) < 2) == false)
        {
            var railingData = thematicProfile.railingData.Find(x => x.themeID == _railingThemeID);
            bool chance = RGUtility.Chancef(railingData?.minorChanceA ?? 1f);
            if (chance == false)
            {
                railing.Column.gameObject.SetActive(false);
            }
        }
    }

    public void ProcessProp(GameObject gameObject, in PropData propData)
    {
        if (_colorThemeID != MapThemeID.Default)
        {
            var renderer = gameObject.GetComponentInChildren<Renderer>();
            if (renderer)
            {
                renderer.sharedMaterial = _sharedMaterial;
            }
        }
    }

    public void ProcessMapObject(GameObject gameObject, in FloorPiece floorPiece)
    {
        if (_colorThemeID != MapThemeID.Default)
        {
            // Wall1 pieces only get the UV shift through an ElevatorController, if present, and
            // return before any renderer swap.
            if (floorPiece.pieceID == PieceID.Wall1)
            {
                var elevatorController = gameObject.GetComponent<ElevatorController>();
                if (elevatorController)
                {
                    var colorData = thematicProfile.colorData.Find(x => x.themeID == _colorThemeID);
                    elevatorController.SetMaterialProperty("_UVShift", new Vector4(colorData.uvShift.x, colorData.uvShift.y, 0, 0));
                }

                return;
            }
            
            var renderer = gameObject.GetComponentInChildren<Renderer>();
            if (renderer)
            {
                renderer.sharedMaterial = _sharedMaterial;
            }
        }
    }

    private void OnDestroy()
    {
        // Destroys only the clone made in Initialialize, not mapMaterial.
        if (_sharedMaterial)
        {
            Destroy(_sharedMaterial);
        }
    }
}
}
