/*
 * Builds simple box-shaped rooms out of prefab tiles, each room a child of one shared "Room
 * Container" object. GenerateRoom picks or creates the room at the current index, then fills it
 * with a floor grid (GenerateGround) and four walls (GenerateWall), and advances index so the next
 * room is placed further along the x axis. The floor and wall grids come from the same width,
 * longs and tileSize values, so the walls line the floor's edges. ClearAllRoom destroys every
 * listed room and resets index, so generation starts again from room 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    public class GenerateMap : MonoBehaviour
    {
        /// <summary>
        /// Room depth along the local z axis; the far wall sits at z = longs.
        /// </summary>
        public int longs;
        public int width;
        public int height;

        /// <summary>
        /// Floor tile and wall segment spacing on x and z; it must be non-zero, since it divides
        /// width and longs.
        /// </summary>
        public int tileSize;
        /// <summary>
        /// Vertical spacing between stacked wall layers; height is the number of layers.
        /// </summary>
        public int heightTileSize;

        public List<GameObject> rooms;

        public List<GameObject> groundPrefabs;
        public List<GameObject> wallPrefabs;

        /// <summary>
        /// Number of rooms generated so far, used both to pick rooms[index] and to offset the next
        /// room on x.
        /// </summary>
        public int index;

        private GameObject roomContainer;

        void Start()
        {
            // Starts each play session with an empty list, discarding any rooms assigned in the
            // inspector.
            rooms = new List<GameObject>();
        }

        void Update()
        {
        }

        private void GenerateRoom()
        {
            if (roomContainer == null)
            {
                roomContainer = new GameObject("Room Container");
                roomContainer.transform.position = Vector3.zero;
            }

            // A new room is only added when there is none yet or the last one already has content;
            // an empty last room is kept instead of adding another.
            if (rooms.Count == 0 || (rooms.Count > 0 && rooms[rooms.Count - 1].transform.childCount > 0))
            {
                GameObject room = new GameObject("Room " + index.ToString());
                // Rooms sit in a row along x with a gap of 5 units; for example, with width 20
                // room 2 starts at x = 2 * 25 = 50.
                room.transform.position = new Vector3(index * (width + 5f), 0, 0);
                room.transform.SetParent(roomContainer.transform);
                rooms.Add(room);
            }

            var selectRoom = rooms[index];
            GenerateGround(selectRoom);
            GenerateWall(selectRoom);
            index++;
        }

        private void GenerateGround(GameObject room)
        {
            if (groundPrefabs.Count == 0)
            {
                return;
            }

            GameObject groundPre = new GameObject("Ground");
            groundPre.transform.localPosition = Vector3.zero;
            groundPre.transform.SetParent(room.transform, false);

            // Both operands are ints, so the division already truncates; for example, width 10,
            // longs 6 and tileSize 2 give 5 by 3 = 15 floor tiles.
            int colum = Mathf.FloorToInt(width / tileSize);
            int row = Mathf.FloorToInt(longs / tileSize);
            for (int i = 0; i < colum; i++)
            {
                for (int j = 0; j < row; j++)
                {
                    // Each tile independently gets a random ground prefab; this local index hides
                    // the field of the same name.
                    int index = Random.Range(0, groundPrefabs.Count);
                    Vector3 position = new Vector3(i * tileSize, 0, j * tileSize);
                    GameObject newGround = Instantiate(groundPrefabs[index], groundPre.transform);
                    newGround.transform.localPosition = position;
                    newGround.transform.rotation = Quaternion.identity;
                }
            }
        }

        private void GenerateWall(GameObject room)
        {
            if (wallPrefabs.Count == 0)
            {
                return;
            }

            GameObject wallPre = new GameObject("Wall");
            wallPre.transform.localPosition = Vector3.zero;
            wallPre.transform.SetParent(room.transform, false);

            int colum = Mathf.FloorToInt(width / tileSize);
            int row = Mathf.FloorToInt(longs / tileSize);

            GameObject wallUpContainer = new GameObject("WallUpContainer");
            wallUpContainer.transform.localPosition = Vector3.zero;
            wallUpContainer.transform.SetParent(wallPre.transform, false);

            GameObject wallDownContainer = new GameObject("WallDownContainer");
            wallDownContainer.transform.localPosition = Vector3.zero;
            wallDownContainer.transform.SetParent(wallPre.transform, false);

            for (int i = 0; i < colum; i++)
            {
                // One prefab is chosen per column and used for every layer of that column on both
                // opposite walls, so facing walls match.
                int index = Random.Range(0, wallPrefabs.Count);
                for (int j = 0; j < height; j++)
                {
                    // Near wall at z = 0 and far wall at z = longs; for example, height 3 and
                    // heightTileSize 2 stack layers at y = 0, 2 and 4.
                    Vector3 downPosition = new Vector3(i * tileSize, j * heightTileSize, 0);
                    GameObject newWallD = Instantiate(wallPrefabs[index], wallDownContainer.transform);
                    newWallD.transform.localPosition = downPosition;
                    newWallD.transform.rotation = Quaternion.identity;

                    Vector3 upPosition = new Vector3(i * tileSize, j * heightTileSize, longs);
                    GameObject newWallU = Instantiate(wallPrefabs[index], wallUpContainer.transform);
                    newWallU.transform.localPosition = upPosition;
                    newWallU.transform.rotation = Quaternion.identity;
                }
            }

            GameObject wallRightContainer = new GameObject("WallRightContainer");
            wallRightContainer.transform.localPosition = Vector3.zero;
            wallRightContainer.transform.SetParent(wallPre.transform, false);

            GameObject wallLeftContainer = new GameObject("WallLeftContainer");
            wallLeftContainer.transform.localPosition = Vector3.zero;
            wallLeftContainer.transform.SetParent(wallPre.transform, false);
            for (int i = 0; i < row; i++)
            {
                int index = Random.Range(0, wallPrefabs.Count);
                for (int j = 0; j < height; j++)
                {
                    // Side walls run along z at x = 0 and x = width and are turned 90 degrees
                    // about y, in opposite directions, so they face each other.
                    Vector3 leftPosition = new Vector3(0, j * heightTileSize, i * tileSize);
                    GameObject newWallL = Instantiate(wallPrefabs[index], wallLeftContainer.transform);
                    newWallL.transform.localPosition = leftPosition;
                    newWallL.transform.rotation = Quaternion.Euler(0, 90, 0);

                    Vector3 rightPosition = new Vector3(width, j * heightTileSize, i * tileSize);
                    GameObject newWallR = Instantiate(wallPrefabs[index], wallRightContainer.transform);
                    newWallR.transform.localPosition = rightPosition;
                    newWallR.transform.rotation = Quaternion.Euler(0, -90, 0);
                }
            }
        }

        private void ClearAllRoom()
        {
            if (rooms.Count > 0)
            {
                // Walks backwards so list entries are not disturbed while destroying;
                // DestroyImmediate also works outside play mode. The container itself is kept.
                for (int i = rooms.Count - 1; i >= 0; i--)
                {
                    DestroyImmediate(rooms[i].gameObject);
                }

                rooms.Clear();
                index = 0;
            }
        }
    }
}
