/*
 * Map event asset that adds its own prefabs to the main map's Floor piece. ApplyEvent takes the
 * first prefab list of eventData, drops floor prefabs for which HasPlacePosition matches
 * rejectPositions, and appends each event prefab to every prefab set, with its target set by
 * ProcessPieceData according to eventType.
 */
using System.Collections.Generic;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace NORDEVEX
{
[CreateAssetMenu(menuName = "Database/ThematicEvent")]
public class ThematicEvent : ScriptableObject
{
    public ThematicEventType    eventType;
    public MapPiecesData        eventData;
    public List<PlacePosition>  rejectPositions;

    public virtual void ApplyEvent(MapData mapData)
    {
        var prefabs = default(List<PiecePrefabData>);

        // Only the first piece's first prefab set is used; without one, a warning is logged and
        // the map is left unchanged.
        if (eventData.mapPiecesData.Count > 0 &&
            eventData.mapPiecesData[0].prefabsDataSet.Count > 0)
        {
            prefabs = eventData.mapPiecesData[0].prefabsDataSet[0].piecesPrefabData;
        }

        if (prefabs == null)
        {
            Debug.LogWarning("No ThematicEvent Data");
            return;
        }

        var mapData0 = mapData.mainMapData;
        // If the main map has no Floor piece, nothing is changed.
        int index = mapData0.mapPiecesData.FindIndex(x => x.pieceID == PieceID.Floor);

        if (index != -1)
        {
            var mapPiecesData = mapData0.mapPiecesData[index];
            // Both lists are rebuilt as new List copies before editing, so removals and additions
            // do not reach the lists they were copied from.
            mapPiecesData.prefabsDataSet = new List<PiecePrefabDataSet>(mapPiecesData.prefabsDataSet);
            for (int i = 0; i < mapPiecesData.prefabsDataSet.Count; i ++)
            {
                var item = mapPiecesData.prefabsDataSet[i];
                item.piecesPrefabData = new List<PiecePrefabData>(item.piecesPrefabData);

                if (rejectPositions.Count > 0)
                {
                    item.piecesPrefabData = item.piecesPrefabData.FindAll(x => !x.HasPlacePosition(rejectPositions));
                }

                for (int j = 0; j < prefabs.Count; j ++)
                {
                    var prefab = prefabs[j];
                    
                    ProcessPieceData(ref prefab);

                    item.piecesPrefabData.Add(prefab);
                }
                
                mapPiecesData.prefabsDataSet[i] = item;
            }
            
            mapData0.mapPiecesData[index] = mapPiecesData;
        }
    }

    private void ProcessPieceData(ref PiecePrefabData data)
    {
        if (this.eventType == ThematicEventType.RootObstacles)
        {
            // Levels below 4 give target 1; level 4 and above give 2.
            int target = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>().CurrentLevel < 4 ? 1 : 2;
            data.target = target;
        }
        
        if (this.eventType == ThematicEventType.TrapObstacles)
        {
            int level = CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>().CurrentLevel;

            // 다음 스테이지에 설치되기 때문에 스테이지 레벨 + 1을 사용한다
            int target = CoreLifetimeScope.SharedContainer.Resolve<ITrapManager>().GetTrapCount(level + 1);
            data.target = target;
        }
    }
}
}
