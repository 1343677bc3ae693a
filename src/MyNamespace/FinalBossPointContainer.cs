/*
 * Places point slots for the final boss along a curve taken from a serialized stream of 3D
 * samples, replacing the base layout when there is more than one point. GeneratePoints picks
 * sample indices spread symmetrically around the stream's middle entry. It flattens each sample to
 * the XZ plane, scales it by scaleXZ, offsets it by additionDirection and adds it to
 * _convertedPoints, left then right for each pair. Initialization moves the look-at target to the
 * container's local origin. UpdateLookAt then turns each mount toward that target from the slot's
 * mid joint, blended by the slot's lookAtAmount.
 */
using NORDEVEX;
using UnityEngine;

namespace MyNamespace
{
    public class FinalBossPointContainer : PointContainer
    {
        /// <summary>
        /// Only the x and z of each sample are used, and the stream length sets the spacing between
        /// chosen indices.
        /// </summary>
        [SerializeField] private VectorStream3 circleVectorStream3;
        [SerializeField] private float distanceToCenter = 0.75f;
        [SerializeField] private Vector3 additionDirection;
        [SerializeField] private Vector2 scaleXZ;

        public override void Initialization()
        {
            base.Initialization();
            // Puts the look-at target at the container's local origin, so UpdateLookAt aims each
            // mount from its mid joint toward that origin.
            _lookAtTransform.localPosition = Vector3.zero;
        }

        protected override void GeneratePoints()
        {
            // A single point uses the base layout; a count of zero or less leaves _convertedPoints
            // unchanged.
            if (_pointCount == 1)
            {
                base.GeneratePoints();
                return;
            }

            if (_pointCount > 1)
            {
                int circleVectorStreamAmoumt = circleVectorStream3.stream.Length;
                int leftRightAmount = circleVectorStreamAmoumt / _pointCount;
                _convertedPoints.Clear();

                if (_pointCount % 2 == 0)
                {
                    int pairAmount = _pointCount / 2;
                    // Integer division already truncates. Example with 21 samples and 4 points:
                    // middleIndex 10, pairAmount 2, gabAmount 5 and half-gap 2, so pair 0 uses
                    // indices 7 and 13 and pair 1 uses 2 and 18. With too few samples gabAmount
                    // becomes 0 and every point lands on the middle sample.
                    int gabAmount = Mathf.FloorToInt((circleVectorStreamAmoumt - 1) / 2 / pairAmount);
                    int middleIndex = (circleVectorStreamAmoumt - 1) / 2;

                    for (int i = 0; i < pairAmount; i++)
                    {
                        // The left index is clamped at 0; the right index below is clamped at the
                        // last sample.
                        var total = middleIndex - gabAmount * (i + 1) + Mathf.FloorToInt(gabAmount / 2) > 0
                            ? middleIndex - gabAmount * (i + 1) + Mathf.FloorToInt(gabAmount / 2)
                            : 0;
                        // Height is set to 0, x and z are scaled separately, and the offset is
                        // added after scaling.
                        Vector3 point1 = new Vector3(
                            circleVectorStream3.stream[total].x * scaleXZ.x,
                            0,
                            circleVectorStream3.stream[total].z * scaleXZ.y
                        ) + additionDirection;
                        _convertedPoints.Add(point1);
                        var total2 = middleIndex + gabAmount * (i + 1) - Mathf.FloorToInt(gabAmount / 2) <
                                     circleVectorStreamAmoumt - 1
                            ? middleIndex + gabAmount * (i + 1) - Mathf.FloorToInt(gabAmount / 2)
                            : circleVectorStreamAmoumt - 1;
                        Vector3 point2 = new Vector3(
                            circleVectorStream3.stream[total2].x * scaleXZ.x,
                            0,
                            circleVectorStream3.stream[total2].z * scaleXZ.y
                        ) + additionDirection;
                        _convertedPoints.Add(point2);
                    }
                }
                else if (_pointCount % 2 != 0)
                {
                    int pairAmount = (_pointCount - 1) / 2;
                    // Example with 21 samples and 5 points: the middle sample 10 is added first,
                    // then pairs at 5 and 15, then 0 and 20. There is no half-gap shift here, so
                    // the outer pair reaches both ends.
                    int gabAmount = Mathf.FloorToInt((circleVectorStreamAmoumt - 1) / 2 / pairAmount);
                    int middleIndex = (circleVectorStreamAmoumt - 1) / 2;

                    Vector3 point = new Vector3(
                        circleVectorStream3.stream[middleIndex].x * scaleXZ.x,
                        0,
                        circleVectorStream3.stream[middleIndex].z * scaleXZ.y
                    ) + additionDirection;
                    _convertedPoints.Add(point);
                    for (int i = 0; i < pairAmount; i++)
                    {
                        var total = middleIndex - gabAmount * (i + 1) > 0 ? middleIndex - gabAmount * (i + 1) : 0;
                        Vector3 point1 = new Vector3(
                            circleVectorStream3.stream[total].x * scaleXZ.x,
                            0,
                            circleVectorStream3.stream[total].z * scaleXZ.y
                        ) + additionDirection;
                        _convertedPoints.Add(point1);
                        var total2 = middleIndex + gabAmount * (i + 1) < circleVectorStreamAmoumt - 1
                            ? middleIndex + gabAmount * (i + 1)
                            : circleVectorStreamAmoumt - 1;
                        Vector3 point2 = new Vector3(
                            circleVectorStream3.stream[total2].x * scaleXZ.x,
                            0,
                            circleVectorStream3.stream[total2].z * scaleXZ.y
                        ) + additionDirection;
                        _convertedPoints.Add(point2);
                    }
                }
            }
        }

        protected override void UpdateLookAt(PointTransform pointTf)
        {
            Transform tf = pointTf.mountTransform;

            Vector3 lookAtDirectionRemapped = (_lookAtTransform.localPosition - pointTf.localMidJointPosition);
            Vector3 lookAtDirectionRemappedUp = lookAtUpwardDir;
            Quaternion toRot =
                Quaternion.LookRotation(lookAtDirectionRemapped, lookAtDirectionRemappedUp) *
                Quaternion.Euler(lookAtEulerRotation);
            // lookAtAmount blends from no rotation at 0 to the full look rotation at 1; 0.5 gives
            // the halfway orientation.
            tf.localRotation = Quaternion.Slerp(Quaternion.identity, toRot, pointTf.lookAtAmount);
        }

        protected override void ConfigureSlotPosition(PointTransform ptTf)
        {
            base.ConfigureSlotPosition(ptTf);
        }
    }
}
