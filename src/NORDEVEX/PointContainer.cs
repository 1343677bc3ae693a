/*
 * Lays out mount points and animates the items hanging from them. Points are relaxed Voronoi cell
 * centroids in a rectangle, centered under a generated root object and jittered; each gets a root
 * node plus a child mount node turned toward a look-at node. MountingManager binds a slot to each
 * point and calls ConfigureSlot after mounting, which raises the point's pivot by the item's
 * height. Every frame, points with occupied slots bob and rock their item along curves and tilt by
 * the lag between two particles chasing the mid and top joints.
 */
using System.Collections.Generic;
using DG.Tweening;
using SharpVoronoiLib;
using Unity.Mathematics;
using UnityEngine;

namespace NORDEVEX {

	/// <summary>
	/// transform is the root node the simulation moves and tilts, mountTransform its child that
	/// items hang from; joint positions are in the container root's local space, while particles
	/// hold world positions.
	/// </summary>
	public class PointTransform {
		public Transform transform;
		public Transform mountTransform;
		public Vector3 localMidJointPosition;
		public Vector3 localTopJointPosition;
		public MountingSlot slot;
		public float timer;
		public float timer2;
		public float randRotation;
		public float lookAtAmount;

		public class Particle {
			public Vector3 position;
		}

		public float simAngleScale;
		public Particle midParticle;
		public Particle topParticle;

		public PointTransform(Transform tf, Transform subTf) {
			transform = tf;
			mountTransform = subTf;

			midParticle = new Particle();
			midParticle.position = tf.position;

			topParticle = new Particle();
			topParticle.position = tf.position;
		}

		public void Bind(MountingSlot aSlot) => slot = aSlot;
	}

	public class PointContainer : MonoBehaviour {
		[SerializeField] private int initialPointCount = 1;
		[SerializeField] private Vector3 pointJitter = Vector3.zero;
		[SerializeField] private int relaxIterationCount = 5;

		[SerializeField] private Vector2 areaScale = Vector2.one;
		[SerializeField] private Vector3 containerOrigin = new Vector3(0f, 1f, -0.57f);

		[SerializeField] private Vector3 lookAtOrigin = new Vector3(0f,-1f,0f);
		[SerializeField] protected Vector3 lookAtUpwardDir = new Vector3(0f,1f,0f);
		[SerializeField] protected Vector3 lookAtEulerRotation = new Vector3(0f,90f,0f);

		[SerializeField] private float lookAtAmount = 1f;
		[SerializeField] private float lookAtAmountJitter = 0.1f;		
		[SerializeField] private bool autoLookAt;

		[SerializeField] private float floatingCycleDuration = 4f;
		[SerializeField] private AnimationCurve floatingCycleCurve;
		[SerializeField] private float floatingCycleRemapMax = 0.1f;
		[SerializeField] private float floatingCycleRemapMin;

		[SerializeField] private float rotationCycleDuration = 2f;
		[SerializeField] private AnimationCurve rotationCycleCurve;
		[SerializeField] private float rotationCycleRemapMax = 4f;
		[SerializeField] private float rotationCycleRemapMin;

		[SerializeField] private float randomInitialRotation = 5f;
		
		[System.Serializable]
		public class SimulationConfiguration {
			public float elasticity = 1f;
			public float speed = 16f;
		}

		[SerializeField] private SimulationConfiguration topJointConfiguration;
		[SerializeField] private SimulationConfiguration midJointConfiguration;

		[SerializeField] private float midJointDragMaxDist;
		[SerializeField] private AnimationCurve midJointDragCurve;

		[SerializeField] private float simulationAngleScale = 1f;
		[SerializeField] private float simulationAngleJitter;

		/// <summary>
		/// Number of active points; _transforms may hold more nodes, which are never destroyed but
		/// are skipped by the layout and per-frame loops that stop at this count.
		/// </summary>
		protected int _pointCount;
		Vector2 _size;
		private VoronoiPlane _plane;

		protected Transform _rootTransform;
		protected Transform _lookAtTransform;

		private List<PointTransform> _transforms;

		protected List<Vector3> _convertedPoints = new List<Vector3>();

		private bool _initialized = false;
		private URandom _random;
		
		void Awake() {
			Initialization();
		}

		public virtual void Initialization() {
			// Guarded because MountingManager also calls this from its own Awake; whichever runs
			// first builds the container.
			if(_initialized) {
				return;
			}

			_initialized = true;
			_random = URandom.CreateSeeded();

			// create Point Container root & lookAt transform

			_rootTransform = new GameObject().GetComponent<Transform>();
			_rootTransform.SetParent(transform);
			_rootTransform.localPosition = containerOrigin;
			_rootTransform.localRotation = Quaternion.identity;
			_rootTransform.gameObject.name = "PointContainer";

			// The look-at node is a child of the root, so aiming can be computed entirely in
			// root-local space.
			_lookAtTransform = new GameObject().GetComponent<Transform>();
			_lookAtTransform.SetParent(_rootTransform);
			_lookAtTransform.localPosition = lookAtOrigin;
			_lookAtTransform.localRotation = Quaternion.identity;
			_lookAtTransform.gameObject.name = "Node_LookAt";

			_transforms = new List<PointTransform>();

			// generate initial voronoi
			_pointCount = initialPointCount;
			ReGeneratePoints();
		}

		private void UpdateContainerTransform() {
			_rootTransform.localPosition = containerOrigin;			
			_lookAtTransform.localPosition = lookAtOrigin;
		}

		private void ReGeneratePoints() {
			// generate voronoi
			GeneratePoints();

			// update transforms
			UpdateTransforms();
		}

		/// <summary>
		/// Regenerates only when the value changes, which ConfigureCapacity relies on; slots are
		/// not rebuilt here.
		/// </summary>
		public int PointCount {
			get => _pointCount;
			set {
				if(_pointCount != value) {
					_pointCount = value;
					ReGeneratePoints();
				}
			}
		}

		Vector2 GetPoint(int idx) {
			// Uses the relaxed cell's centroid rather than the site itself.
			var pt = _plane.Sites[idx].Centroid;
			return new Vector2((float)pt.X, (float)pt.Y);
		}

		public void UnbindAll() {
			foreach(var transform in _transforms) {
				transform.slot = null;
			}
		}

		public PointTransform GetTransform(int idx) {
			if(idx > _transforms.Count) {
				throw new System.ArgumentException("Exceeding index");
			}
			return _transforms[idx];
		}

		protected virtual void GeneratePoints() {

			// A single point gets a tiny plane, so after centering its centroid sits almost
			// exactly at the root.
			if(_pointCount == 1) {
				_size = new Vector2(0.01f, 0.01f);
			} else {
				_size = CalcContainerSize(_pointCount);
			}

			var plane = new VoronoiPlane(0d ,0d, _size.x, _size.y);
			plane.GenerateRandomSites(_pointCount, PointGenerationMethod.Gaussian);
			// Border edges close the cells along the rectangle's edge so each has a centroid;
			// relaxation then spreads the sites more evenly.
			plane.Tessellate(BorderEdgeGeneration.MakeBorderEdges);

			if(relaxIterationCount > 0) {
				plane.Relax(relaxIterationCount);
			}

			_plane = plane;

			ConvertPoints();
		}

		Vector3 PointTranslation => new Vector3(-_size.x * 0.5f, 0f, -_size.y * 0.5f);

		protected void ConvertPoints() {
			if (_plane.Sites is null) return;
			_convertedPoints.Clear();
			for(var i = 0; i < _pointCount; i++) {

				// Centers the rectangle on the root and maps plane Y to Z; e.g. centroid (0.6,
				// 0.1) in a 0.8 by 0.4 plane becomes (0.2, 0, -0.1), then each axis shifts
				// uniformly within ±pointJitter.
				var p = GetPoint(i) - (_size * 0.5f);
				Vector3 vp = new Vector3(p.x, 0f, p.y);
				vp.x += _random.NextFloat(-pointJitter.x, pointJitter.x);
				vp.y += _random.NextFloat(-pointJitter.y, pointJitter.y);
				vp.z += _random.NextFloat(-pointJitter.z, pointJitter.z);
				_convertedPoints.Add(vp);
			}
		}

		Vector2 CalcContainerSize(int pointCount) {
			// pointCount is not used; with areaScale (1, 1) the plane is 0.8 by 0.4.
			return new Vector2(0.8f, 0.4f) * areaScale;
		}

		private void UpdateTransforms() {
			// create nodes as needed
			if(_transforms.Count < _pointCount) {
				int addCount = _pointCount - _transforms.Count;

				for(var i = 0; i < addCount; i++) {
					GameObject rootGo = new GameObject();
					rootGo.transform.SetParent(_rootTransform);
					rootGo.transform.localPosition = Vector3.zero;
					rootGo.transform.localRotation = quaternion.identity;
					rootGo.name = "Node_Root_" + _transforms.Count.ToString();

					GameObject mountGo = new GameObject();
					mountGo.transform.SetParent(rootGo.transform);
					mountGo.transform.localPosition = Vector3.zero;
					mountGo.transform.localRotation = quaternion.identity;
					mountGo.name = "Node_Mount_" + _transforms.Count.ToString();

					_transforms.Add(new PointTransform(rootGo.transform, mountGo.transform));
				}
			}

			for(var i = 0; i < _pointCount; i++) {
				var pt = _transforms[i];
				pt.transform.localPosition = _convertedPoints[i];
				_transforms[i].localMidJointPosition = _convertedPoints[i];
				_transforms[i].localTopJointPosition = _convertedPoints[i];

				pt.timer = _random.NextFloat(0f, floatingCycleDuration);
				pt.timer2 = _random.NextFloat(0f, rotationCycleDuration);
				pt.randRotation = _random.NextFloat(0f, randomInitialRotation);
				// Values over 1 behave as 1, because Slerp in UpdateLookAt clamps its parameter.
				pt.lookAtAmount = lookAtAmount + _random.NextFloat(-lookAtAmountJitter, lookAtAmountJitter);
				pt.simAngleScale = simulationAngleScale + _random.NextFloat(-simulationAngleJitter, simulationAngleJitter);

				ConfigureSlotPosition(pt);
				UpdateLookAt(pt);
			}
		}

		/// <summary>
		/// Aims from the mid joint to the look-at node, adds lookAtEulerRotation, then blends from
		/// identity by lookAtAmount: 0 leaves the mount unrotated, 0.5 turns it halfway.
		/// </summary>
		protected virtual void UpdateLookAt(PointTransform pointTf) {
			Transform tf = pointTf.mountTransform;
			Vector3 toLookAt = _lookAtTransform.localPosition - pointTf.localMidJointPosition;
			Vector3 upAxis = lookAtUpwardDir;
            Quaternion q = Quaternion.LookRotation(toLookAt, upAxis) * Quaternion.Euler(lookAtEulerRotation);
			tf.localRotation = Quaternion.Slerp( Quaternion.identity, q, pointTf.lookAtAmount);
		}

		void Update() {
			// With autoLookAt off, mounts keep the aim set in UpdateTransforms and ConfigureSlot.
			if(autoLookAt) {
				for(var i = 0; i < _pointCount; i++) {
					UpdateLookAt(_transforms[i]);
				}
			}

			for(var i = 0; i < _pointCount; i++) {
				var pt = _transforms[i];
				var slot = pt.slot;
				if(slot != null && !slot.IsFree) {
					ProcessAnimation(pt);

					UpdateSimulation(pt, Time.deltaTime);
				}
			}
		}
		
		/// <summary>
		/// Each particle closes a fraction clamp01(elasticity × dt × speed) of its gap to its
		/// joint, e.g. 1 × 1/60 × 16 ≈ 0.27 per frame. The mid particle's fraction is also scaled
		/// by 1 minus midJointDragCurve at gap / midJointDragMaxDist, so where the curve reaches 1
		/// the mid particle stops following.
		/// </summary>
		void UpdateSimulation(PointTransform ptTf, float timeVar) {
			Vector3 tPos = _rootTransform.TransformPoint(ptTf.localMidJointPosition);

			var midParticle = ptTf.midParticle;
			var m1 = tPos - midParticle.position;

			// InverseLerp returns 0 when midJointDragMaxDist is 0, so the curve is then always
			// read at 0.
			var dist = Mathf.Clamp01(Mathf.InverseLerp(0f, midJointDragMaxDist, m1.magnitude));
			float distV = midJointDragCurve.Evaluate(dist);
			
			midParticle.position += m1 * (Mathf.Clamp01(midJointConfiguration.elasticity * timeVar * midJointConfiguration.speed) * (1f - distV));
			
			Vector3 t2Pos = _rootTransform.TransformPoint(ptTf.localTopJointPosition);

			var topParticle = ptTf.topParticle;
			var t1 = t2Pos - topParticle.position;

			topParticle.position += t1 * Mathf.Clamp01(topJointConfiguration.elasticity * timeVar * topJointConfiguration.speed);

			// Angle from straight down to the top-to-mid direction, 0 when the mid particle hangs
			// directly below. Acos yields 0 to 180 degrees only, so the tilt about X keeps its
			// sign whichever way the mid particle lags.
			float targetAngle = Mathf.Acos(Vector3.Dot(Vector3.down, (midParticle.position - topParticle.position).normalized)) * Mathf.Rad2Deg;
			// The root node follows the top particle and carries the mount node, which hangs the
			// item's height below it.
			ptTf.transform.position = topParticle.position;
			ptTf.transform.localRotation = Quaternion.Euler(targetAngle * ptTf.simAngleScale, 0f, 0f);
		}

        void ProcessAnimation(PointTransform ptTransform) {
            ptTransform.timer += Time.deltaTime;
            // Wraps to 0 past the duration, so t sweeps 0 to 1 and restarts.
            if(ptTransform.timer > floatingCycleDuration) ptTransform.timer = 0f;
            float t = Mathf.Clamp01(ptTransform.timer / floatingCycleDuration);
            float v = floatingCycleCurve.Evaluate(t);

			if(ptTransform.slot.mountedItem != null) {
				ptTransform.slot.mountedItem.transform.localPosition = new Vector3(0f, Mathf.Lerp(floatingCycleRemapMin, floatingCycleRemapMax, v), 0f);
			}

            ptTransform.timer2 += Time.deltaTime;
            if(ptTransform.timer2 > rotationCycleDuration) ptTransform.timer2 = 0f;
            float t2 = Mathf.Clamp01(ptTransform.timer2 / rotationCycleDuration);
            float v2 = rotationCycleCurve.Evaluate(t2);
            
			if(ptTransform.slot.mountedItem != null) {
				// Curve angle plus the point's fixed random offset from UpdateTransforms.
				float rotation = Mathf.Lerp(rotationCycleRemapMin, rotationCycleRemapMax, v2) + ptTransform.randRotation;
				ptTransform.slot.mountedItem.transform.localRotation = Quaternion.Euler(rotation, 0f, 0f);
			}
        }

		protected virtual void ConfigureSlotPosition(PointTransform ptTf) {
			MountingSlot slot = ptTf.slot;
			// With no occupied slot the top joint coincides with the mid joint.
			if(slot == null || slot.IsFree) {
				ptTf.localTopJointPosition = ptTf.localMidJointPosition;
				return;
			}

			float height = slot.measuredHeight;
			// E.g. mid (0.2, 0, -0.1) and height 0.3 give top (0.2, 0.3, -0.1); the root node goes
			// there and the mount node back to the mid joint, hanging the item 0.3 below the
			// pivot.
			ptTf.localTopJointPosition = ptTf.localMidJointPosition + new Vector3(0f, height, 0f);			
			ptTf.transform.localRotation = Quaternion.identity;
			ptTf.transform.localPosition = ptTf.localTopJointPosition;
			ptTf.mountTransform.localRotation = Quaternion.identity;
			ptTf.mountTransform.position = _rootTransform.TransformPoint(ptTf.localMidJointPosition);

			// Starting both particles at their joints' current positions prevents a swing from
			// stale positions.
			void ResetParticles()
			{
				ptTf.topParticle.position = ptTf.transform.position;
				ptTf.midParticle.position = ptTf.mountTransform.position;
			}
			ResetParticles();
		}

		public void ConfigureSlot(MountingSlot slot) {
			// A slot bound to no point is ignored.
			int index = _transforms.FindIndex(x => x.slot == slot);
			if(index != -1) {
				ConfigureSlotPosition(_transforms[index]);
				UpdateLookAt(_transforms[index]);
			}
		}

		void OnDrawGizmos() {
			// _rootTransform and _transforms exist only after Initialization.
			if(!_initialized) return;

			for(var i = 0; i < _pointCount; i++) {
				var pt = _rootTransform.TransformPoint(_transforms[i].localMidJointPosition);

				Gizmos.color = Color.green;
				Gizmos.DrawWireSphere(pt, 0.1f);
			}
		}
	}
}
