/*
 * Reshapes the path to the level exit by moving the elevator floor piece to the floor piece
 * nearest the hero and moving that floor piece to where the elevator was. Awake fetches the map
 * generator and hero position provider from a shared container, so it must run before BeginFork.
 * OnPathConfirmed fires either right away when there is no floor to use, or two seconds after the
 * swap through a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NORDEVEX;
using UnityEngine;
using VContainer;

namespace NORDEVEX
{
    public class WayShaper : MonoBehaviour
    {
        public event Action OnPathConfirmed;

        private IMapGenerator _mapGenerator;

        private IHeroPositionProvider _heroPositionProvider;

        private void Awake()
        {
            _mapGenerator = CoreLifetimeScope.SharedContainer.Resolve<IMapGenerator>();
            _heroPositionProvider = CoreLifetimeScope.SharedContainer.Resolve<IHeroPositionProvider>();
        }

        public bool ShouldForkWay(int currentLevel)
        {
            // Currently forks on every level, whatever number is passed.
            return true;
        }

        /// <summary>
        /// Returns the key whose transform is closest to the hero's position; if no distance is
        /// below float.MaxValue it falls back to floorKeys.Pick().
        /// </summary>
        private PieceKey NearestFloorObject(List<PieceKey> floorKeys, Dictionary<PieceKey, Transform> transformMap)
        {
            Vector3 heroPos = _heroPositionProvider.TargetPosition3;
            
            float closest = float.MaxValue;
            var found = false;
            var val = new PieceKey();
            foreach (var key in floorKeys)
            {
                var dist = Vector3.Distance(transformMap[key].position, heroPos);
                if (dist < closest)
                {
                    closest = dist;
                    val = key;
                    found = true;
                }
            }
            if (found)
            {
                return val;
            }
            return floorKeys.Pick();
        }
        
        private IEnumerator DelayFork()
        {
            yield return new WaitForSeconds(2);
            EmitForkComplete();
        }

        public void BeginFork()
        {
            // The elevator location is rounded to build the same key the map uses for its elevator
            // floor piece.
            _mapGenerator.GetElevatorKey(out var end);
            var endKey = new PieceKey() {key = end.ToRounded(), piece = PieceID.ElevatorFloor};

            var floorKeys = _mapGenerator.GetMainFloorObjects(out var transformMap);
            if (floorKeys.Count == 0)
            {
                Debug.LogError("No floor available, fork failed");
                // Listeners are still notified so a waiting caller is not left without a
                // completion signal.
                OnPathConfirmed?.Invoke();
                return;
            }
            var startKey = NearestFloorObject(floorKeys, transformMap);
            
            var endPiece = _mapGenerator.GetInstancedPieceData(endKey);
            var startPiece = _mapGenerator.GetInstancedPieceData(startKey);
            
            var originalEndPos = endPiece.transform.position;
            var originalStartPos = startPiece.transform.position;
            
            // Only x and z are swapped, each piece keeps its own height; for example, elevator
            // (10,0,5) and floor (2,1,3) become (2,0,3) and (10,1,5).
            endPiece.transform.position = new Vector3(originalStartPos.x, originalEndPos.y, originalStartPos.z);
            startPiece.transform.position = new Vector3(originalEndPos.x, originalStartPos.y, originalEndPos.z);
            StartCoroutine(DelayFork());
        }

        private void EmitForkComplete()
        {
            OnPathConfirmed?.Invoke();
        }
    }
}
