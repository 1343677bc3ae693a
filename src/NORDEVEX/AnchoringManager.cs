/*
 * Hands out anchor points around a character from two pools and animates objects mounted on them.
 * Temporary anchors are child transforms of a container; a request holds one for a timed period,
 * and LateUpdate returns it when the time runs out. Persistent anchors are built from the first
 * profile layer's curve and given out as id handles. Mount attaches an object to one of these
 * anchors, and LateUpdate then makes it bob, turns it, and pulls the anchor smoothly toward its
 * goal position. A callback on TaskMasterSystem aims anchored items at live entity targets, moving
 * an anchor to a profile layer from which the target can be seen. Initialization must run before
 * any other call, because it creates the random generator, the entity manager, the task system
 * reference and the anchor lists.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using VContainer;
using Action = System.Action;
using Object = System.Object;
using Random = UnityEngine.Random;

namespace NORDEVEX
{
  /// <summary>
  /// Anchors move between free and used lists and are never destroyed, so an anchor's id stays
  /// valid for as long as the manager exists.
  /// </summary>
  public class AnchoringManager : MonoBehaviour, IAnchorProvider
  {
    /// <summary>
    /// One anchor record. layer stays -1 until SetAnchorLockOnTarget places the anchor on a profile
    /// layer. For temporary anchors, time is the usage time still left. localPosition is the goal
    /// position relative to the anchor's container, and the simulation steers toward it.
    /// </summary>
    public class AnchorInfo
    {
      public int              id;
      public int              layer;
      public Transform        transform;
      public float            time;
      public Vector3          localPosition;
      public AnchorTransform  anchorTransform;
      public IAnchoredItem    anchoredItem;

      /// <summary>
      /// Clears only the per-use state. id, transform and localPosition are kept, so the next user
      /// of this anchor starts from wherever it was last placed.
      /// </summary>
      public void ReleaseHandle()
      {
        anchorTransform         = null;
        anchoredItem            = null;
        layer                   = -1;
      }
    }
    /// <summary>
    /// Incremented for every anchor created, temporary and persistent alike, so ids are unique
    /// across both pools; handles are matched by this id.
    /// </summary>
    protected          int     idSeed;

    [SerializeField]
    protected float   anchorUsageTime = 0.25f;
    [SerializeField]
    protected string  prefix          = "point_";
    [SerializeField]
    private string    persistentPrefix = "point_";

    [SerializeField] private bool      isDebug;
    [SerializeField] private Transform debugTransform;

    [SerializeField] private AnchorProfile anchorProfile;

    /// <summary>
    /// Floating cycle: its period in seconds, the curve mapping progress to a ratio, and the range
    /// that ratio is lerped across to give the mounted object's local Y offset.
    /// </summary>
    [SerializeField]                                      private float floatingCycleDuration = 4.0f;
    [SerializeField]                                      private float floatingCycleRemapMax = 0.1f;
    [SerializeField]                                      private AnimationCurve floatingCycleCurve;
    [SerializeField]                                      private float           floatingCycleRemapMin;

    /// <summary>
    /// Rotation cycle, set up like the floating one. The lerped value, plus a random extra up to
    /// randomInitialRotation, is written as the mounted object's X Euler angle.
    /// </summary>
    [SerializeField]                     private float        rotationCycleDuration = 2.5f;
    [SerializeField]                     private float        rotationCycleRemapMax = 8.0f;
    [SerializeField]                     private AnimationCurve rotationCycleCurve;
    [SerializeField]                     private float          rotationCycleRemapMin;
    [SerializeField]                     private float          randomInitialRotation = 3.0f;
    
    [SerializeField]                                       protected Transform containerTransform;
    [SerializeField]                                       private Transform persistentContainerTransform;
    
    /// <summary>
    /// The distance from the anchor to its goal, normalized over anchorPointDragMaxDist, is fed to
    /// the curve, and the result damps each simulation step; anchorPointSimSpeed is the follow rate
    /// used when the item supplies none.
    /// </summary>
    [SerializeField] private AnimationCurve anchorPointDragCurve;
    [SerializeField] private float          anchorPointDragMaxDist = 2.0f;
    [SerializeField] private float          anchorPointSimSpeed    = 16.0f;

    /// <summary>
    /// Free temporary anchors; _sourceAnchors holds all of them and serves as the fallback when
    /// none are free.
    /// </summary>
    private List<AnchorInfo> _anchors                   = new List<AnchorInfo>();
    protected List<AnchorInfo> _sourceAnchors           = new List<AnchorInfo>();
    protected List<AnchorInfo> _usedAnchors             = new List<AnchorInfo>();
    /// <summary>
    /// Free persistent anchors; _usedPersistentAnchors holds those handed out, which LateUpdate and
    /// UpdateAimTarget process.
    /// </summary>
    private List<AnchorInfo> _persistentAnchors         = new List<AnchorInfo>();
    private List<AnchorInfo> _usedPersistentAnchors     = new List<AnchorInfo>();
    private List<AnchorInfo> _sourcePersistentAnchors   = new List<AnchorInfo>();
    
    protected URandom     _random;

    private TaskMasterSystem _taskMasterSystem;
    EntityManager entityManager;

    public float GetSimulationSpeed()
    {
        return anchorPointSimSpeed;
    }

    public Transform ContainerTransform { get => containerTransform; set => containerTransform = value; }
    public Transform PersistentContainerTransform { get => persistentContainerTransform; set => persistentContainerTransform = value; }
    
    /// <summary>
    /// When no character is selected, Initialization is skipped here, so the generator, entity
    /// manager and ring controller stay unset unless it is run another way.
    /// </summary>
    protected virtual void Awake()
    {
      if (CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>().IsCharacterSelected)
      {
        Initialization();
      }
    }
    private RingAnchorController _ringController;
    /// <summary>
    /// The ring controller is instantiated without a parent, so it is not destroyed along with this
    /// object and must be removed here.
    /// </summary>
    void OnDestroy()
    {
      if (_ringController)
      {
        Destroy(_ringController.gameObject);
      }
    }
    protected virtual void Initialization()
    {
      _random = URandom.CreateSeeded();

      entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
      _taskMasterSystem = World.DefaultGameObjectInjectionWorld.GetExistingSystem<TaskMasterSystem>();
      
      // Only direct children are scanned; grandchildren whose names carry the prefix are ignored.
      for(int i = 0; i < containerTransform.childCount; i++)
      {
        Transform transform = containerTransform.GetChild(i);
        if (transform.name.StartsWith(prefix))
        {
          _anchors.Add(new AnchorInfo
          {
            id                  = idSeed++,
            layer               = -1,
            transform           = transform,
            localPosition       = transform.localPosition,
            time                = 0.0f
          });
        }
      }

      // Creates one persistent anchor per point of the first layer's curve, keeping each point's x
      // and z and using a fixed local height of 1.5. A curve with 8 points gives 8 anchors, whose
      // ids continue after the temporary ones.
      VectorStream3 layerCurve = anchorProfile.layers[0].curve;
      for (int i = 0; i < layerCurve.stream.Length; i++)
      {
        float3 position     = layerCurve.stream[i];
        position.y          = 1.5f;
          
        var t               = new GameObject($"Persistent_TF_{i}").transform;
        t.SetParent(persistentContainerTransform);
        t.localPosition     = position;
        t.rotation          = Quaternion.identity;
        
        _persistentAnchors.Add(new AnchorInfo
        {
          id                  = idSeed++,
          layer               = -1,
          transform           = t,
          localPosition       = position,
          time                = 0.0f,
          anchorTransform     = null
        });
      }

      // The source lists are filled after both loops, so they hold every anchor created during
      // initialization.
      _sourceAnchors.AddRange(_anchors);
      _sourcePersistentAnchors.AddRange(_persistentAnchors);

      
      var ringControllerResource = Resources.Load<GameObject>("Prefabs/RingController");

      // The ring controller is a separate root object; UpdateRingController moves it to this
      // object's position every LateUpdate.
      _ringController = GameObject.Instantiate(ringControllerResource)
                                  .GetComponent<RingAnchorController>();
    }
    public IRingProvider GetRingProvider()
    {
      return _ringController;
    }

    /// <summary>
    /// Takes a random free anchor out of the pool for anchorUsageTime × usageTimeModifier seconds
    /// (0.25 × 2 gives 0.5 s) and returns its world position at the moment of the call.
    /// </summary>
    public Vector3 GetTemporaryAnchor(float usageTimeModifier)
    {
      if (_anchors.Count > 0)
      {
        
        // URandom.Next's upper bound is included, so any free anchor can be picked; with one free
        // anchor the range is 0 to 0.
        int index = _random.Next(0, _anchors.Count - 1);
        
        var anchorInfo = _anchors[index];

        _anchors.RemoveAt(index);

        anchorInfo.time = anchorUsageTime * usageTimeModifier;
        
        _usedAnchors.Add(anchorInfo);

        return anchorInfo.transform.position;
      }

      // With every anchor busy, an anchor is chosen by Pick from the full set without being
      // reserved, so callers may receive the same position more than once.
      return _sourceAnchors.Pick().transform.position;
    }

    /// <summary>
    /// When the free pool is empty, a new anchor is created at the first curve point, so the pool
    /// grows and the call still returns a handle. The chosen anchor records the item and moves to
    /// the used list.
    /// </summary>
    public AnchorHandle GetPersistentAnchor(IAnchoredItem item)
    {
      if (_persistentAnchors.Count == 0)
      {
        // create new
        float3 position     = anchorProfile.layers[0].curve.stream[0];
        position.y          = 1.5f;
          
        var t               = new GameObject($"Persistent_TF_{idSeed+1}").transform;
        t.SetParent(persistentContainerTransform);
        t.localPosition     = position;
        t.rotation          = Quaternion.identity;
        
        _persistentAnchors.Add(new AnchorInfo
        {
          id                  = idSeed++,
          layer               = -1,
          transform           = t,
          localPosition       = position,
          time                = 0.0f,
          anchorTransform     = null
        });

        
      }
        
      int index = _random.Next(0, _persistentAnchors.Count - 1);

      AnchorInfo anchorInfo = _persistentAnchors[index];
      anchorInfo.anchoredItem = item;
      _persistentAnchors.RemoveAt(index);
      
      _usedPersistentAnchors.Add(anchorInfo);
      
      // The handle carries only the id and the transform; Mount, SetAnchorLockOnTarget and Release
      // look the anchor up by id in the used list.
      return new AnchorHandle { id = anchorInfo.id, transform = anchorInfo.transform };
    }
    public void ReleasePersistentAnchor(AnchorHandle anchorHandle)
    {
      // Ids that are unknown or already released are not found, so the call does nothing for them
      // and a repeated release is harmless.
      int index = _usedPersistentAnchors.FindIndex(x => x.id == anchorHandle.id);

      if (index != -1)
      {
        AnchorInfo anchorInfo = _usedPersistentAnchors[index];
        anchorInfo.ReleaseHandle();
        _usedPersistentAnchors.RemoveAt(index);
        
        _persistentAnchors.Add(anchorInfo);
      }
    }
    protected virtual void LateUpdate()
    {
      // non persistent anchors
      {
        if (_usedAnchors.Count > 0)
        {
          float deltaTime = Time.deltaTime;
          // The loop runs backwards because entries are removed at i. Each frame subtracts
          // deltaTime, so an anchor held for 0.5 s at 60 fps returns after about 30 frames.
          for (int i = _usedAnchors.Count - 1; i >= 0; i--)
          {
            var anchorInfo       = _usedAnchors[i];
            anchorInfo.time     -= deltaTime;

            if (anchorInfo.time <= 0f)
            {
              _usedAnchors.RemoveAt(i);
              _anchors.Add(anchorInfo);
            }
          }
        }
      }
      
      // persistent anchors
      {
        if (_usedPersistentAnchors.Count > 0)
        {
          foreach (AnchorInfo anchorInfo in _usedPersistentAnchors)
          {
            // Only mounted anchors are animated and simulated; an anchor that is acquired but has
            // no mount keeps its transform unchanged.
            if (anchorInfo.anchorTransform != null)
            {
              ProcessAnimation(anchorInfo);
              UpdateSimulation(anchorInfo);
            }
          }

          // Hands aim updates to TaskMasterSystem in each frame in which at least one persistent
          // anchor is in use.
          _taskMasterSystem.AddUpdateCallback(UpdateAimTarget);
          
        }
      }
      
      UpdateRingController();
    }

    private void UpdateRingController()
    {
      if (_ringController)
      {
        _ringController.transform.position = transform.position;
      }
    }

    private void UpdateAimTarget()
    {
      // Only items that have a live target and ask for updates are handled. A target entity that
      // no longer exists or has no Translation clears the aim. Anchors still on layer -1 are never
      // moved here; only the public SetAnchorLockOnTarget gives them a first layer.
      foreach (AnchorInfo anchorInfo in _usedPersistentAnchors)
      {
        float3 playerPos = transform.position; // we search in front of the hero, not behind it
        if (anchorInfo.anchoredItem != null && anchorInfo.anchoredItem.HasAimLiveTarget && anchorInfo.anchoredItem.UpdateAimLiveTarget)
        {
          LiveAimTarget liveTarget = anchorInfo.anchoredItem.AimLiveTarget;

          if (entityManager.Exists(liveTarget.entity) && entityManager.HasComponent<Translation>(liveTarget.entity))
          {
            Translation abilityPosTr = entityManager.GetComponentData<Translation>(liveTarget.entity);

            // Uses the anchor's goal position, not its simulated transform position, for the
            // visibility check.
            Vector3 anchorPos = persistentContainerTransform.TransformPoint(anchorInfo.localPosition);
            if (anchorInfo.layer != -1 && !IsLookableAnchorPosition(playerPos, anchorPos, abilityPosTr.Value, anchorProfile.layers[anchorInfo.layer].anchorLookAtAngleRadian))
            {
              // move the anchor if its current spot cannot see the target
              if (anchorInfo.anchoredItem.FreeUpdateAnchorOnAction)
              {
                SetAnchorLockOnTarget(anchorInfo, abilityPosTr.Value);
              }
            }

            anchorInfo.anchoredItem.AimAt(abilityPosTr.Value);
          }
          else
          {
            anchorInfo.anchoredItem.ClearAim();
          }
        }
      }
    }

    private void OnDrawGizmos()
    {
    }

    public void SetAnchorLockOnTarget(AnchorHandle anchorHandle, Vector3 position)
    {
      // A handle not found among the used persistent anchors is ignored.
      AnchorInfo anchorInfo = _usedPersistentAnchors.Find(x => x.id == anchorHandle.id);

      if (anchorInfo == null)
      {
        return;
      }

      SetAnchorLockOnTarget(anchorInfo, position);
    }

    /// <summary>
    /// Candidates are the layer's curve points placed by a matrix at the hero's position and
    /// rotation, scaled by the layer scale, so they move with the hero. A candidate counts when the
    /// target lies within the look angle of the hero-to-candidate direction and, once raised by
    /// layerHeight, no other anchor on the same layer is closer than mininumDistance. The candidate
    /// nearest currentAnchorPos wins: with passing candidates 1.2 and 0.4 away, the 0.4 one is
    /// chosen.
    /// </summary>
    private bool TryGetAnchorPosition(int anchorLayerId, AnchorInfo anchorInfo, Vector3 position, Vector3 currentAnchorPos, out Vector3 newPosition)
    {
      // Skips the anchor being moved, so its own current spot does not block it; anchors on other
      // layers never block.
      bool IsPositionEmpty(Vector3 curveAlignedPos, AnchorInfo sourceAnchorInfo, float mininumDist, int layerId)
      {
        foreach (AnchorInfo anchor in _usedPersistentAnchors)
        {
          if (anchor != sourceAnchorInfo && anchor.layer == layerId && Vector3.Distance(persistentContainerTransform.TransformPoint(anchor.localPosition), curveAlignedPos) < mininumDist)
          {
            return false;
          }
        }
        return true;
      }
      
      float3 playerPos = transform.position;// we search in front of the hero, not behind it
      AnchorProfile.AnchorLayer anchorLayer = anchorProfile.layers[anchorLayerId];
      
      bool hasPosition = false;
      
      float distanceToMine = float.MaxValue;
      newPosition = Vector3.zero;
      
      Matrix4x4 lookupAlignMatrix = Matrix4x4.TRS(playerPos, transform.rotation, Vector3.one * anchorLayer.scale);
      for (var i = 0; i < anchorLayer.curve.stream.Length; i++)
      {
        Vector3 anchorLookupWorldPos = lookupAlignMatrix.MultiplyPoint3x4(anchorLayer.curve.stream[i]);
        
        // The visibility test uses the unraised curve point, while the returned position includes
        // layerHeight.
        if (IsLookableAnchorPosition(playerPos, anchorLookupWorldPos, position, anchorLayer.anchorLookAtAngleRadian))
        {
          Vector3 curveAlignPos = anchorLookupWorldPos + new Vector3(0.0f, anchorLayer.layerHeight, 0.0f);
          if (IsPositionEmpty(curveAlignPos, anchorInfo, anchorLayer.mininumDistance, anchorLayerId))
          {
            float dist = Vector3.Distance(curveAlignPos, currentAnchorPos);
            
            if (dist < distanceToMine)
            {
              hasPosition     = true;
              distanceToMine  = dist;
              newPosition     = curveAlignPos;
            }
          }
        }
      }

      return hasPosition;
    }
    
    /// <summary>
    /// Layers are tried in the order 0, 1, 2, and the first layer with any valid spot wins, even
    /// when a later layer has a nearer one.
    /// </summary>
    private void SetAnchorLockOnTarget(AnchorInfo anchorInfo, Vector3 position)
    {
      Vector3 newPosition = Vector3.zero;

      float3 playerPos = transform.position; // we search in front of the hero, not behind it
      
      bool hasPosition = false;
      Vector3 currentAnchorPos = persistentContainerTransform.TransformPoint(anchorInfo.localPosition);
      int anchorLevel = 0;

      
      hasPosition = TryGetAnchorPosition(0, anchorInfo, position, currentAnchorPos, out var pos0);
      if (hasPosition)
      {
        newPosition = pos0;
      }
      
      if (!hasPosition)
      {
        hasPosition = TryGetAnchorPosition(1, anchorInfo, position, currentAnchorPos, out var pos1);
        if (hasPosition)
        {
          anchorLevel = 1;
          newPosition = pos1;
        }
      }
      
      if (!hasPosition)
      {
        hasPosition = TryGetAnchorPosition(2, anchorInfo, position, currentAnchorPos, out var pos2);
        if (hasPosition)
        {
          anchorLevel = 2;
          newPosition = pos2;
        }
      }
      
      // With no spot on any layer the anchor stays where it is and keeps its layer.
      if (!hasPosition)
      {
        Debug.LogError("Cannot find Anchor Layer");
        return;
      }
      
      // The goal moves at once, and localPosition is read back relative to the anchor's parent.
      // UpdateSimulation then overwrites the transform from the particle each frame, so the
      // visible move is smoothed.
      anchorInfo.transform.position = newPosition;
      anchorInfo.localPosition      = anchorInfo.transform.localPosition;
      anchorInfo.layer              = anchorLevel;
    }

    private bool IsLookableAnchorPosition(float3 heroPos, float3 anchorPos, float3 targetPos, float anchorLookAtAngleRadian)
    {
      // The hero-to-anchor direction is the sight axis; the target counts as lookable when it lies
      // inside anchorLookAtAngleRadian around it.
      float3 normal = math.normalize(anchorPos - heroPos);
      return !VectorKit.IsOutOfSight(heroPos, normal, targetPos, anchorLookAtAngleRadian);
    }
    
    
    
    public void Mount(AnchorHandle anchorHandle, Transform mountObjectTransform)
    {
      // A handle not found among the used persistent anchors is ignored.
      AnchorInfo anchorInfo = _usedPersistentAnchors.Find(x => x.id == anchorHandle.id);
      
      if(anchorInfo == null)
      {
        return;
      }
          if (anchorInfo.anchorTransform != null)
          {
              anchorInfo.anchorTransform = null;
          }

          var anchorTransform       = new AnchorTransform(anchorInfo.transform, mountObjectTransform);
              // Random starting phases and a random extra rotation keep objects mounted on
              // different anchors from bobbing and turning in step.
              anchorTransform.timer = _random.NextFloat(0, floatingCycleDuration);
              anchorTransform.timer2 = _random.NextFloat(0, rotationCycleDuration);

              anchorTransform.randRotation = _random.NextFloat(0, randomInitialRotation);
          anchorInfo.anchorTransform = anchorTransform;

          // Parents the object to the anchor at its origin; ProcessAnimation then rewrites the
          // object's local Y and X angle each frame.
          mountObjectTransform.SetParent(anchorInfo.transform);
          mountObjectTransform.localPosition = Vector3.zero;
    }

    private void ProcessAnimation(AnchorInfo anchorInfo)
    {
      var anchorTransform   = anchorInfo.anchorTransform;
        anchorTransform.timer += Time.deltaTime;
        // Each timer wraps to zero once it passes its duration, keeping progress between 0 and 1.
        // With a duration of 4 and a timer of 1, progress is 0.25; a curve ratio of 0.5 with a
        // range of 0 to 0.1 gives a Y offset of 0.05.
        if (anchorTransform.timer > floatingCycleDuration)
        {
          anchorTransform.timer = 0;
        }
        float progress = Mathf.Clamp01(anchorTransform.timer / floatingCycleDuration);
        
        float ratio = floatingCycleCurve.Evaluate(progress);
        
        anchorTransform.timer2 += Time.deltaTime;
        if (anchorTransform.timer2 > rotationCycleDuration)
        {
          anchorTransform.timer2 = 0;
        }
        float progress2 = Mathf.Clamp01(anchorTransform.timer2 / rotationCycleDuration);
        float ratio2 = rotationCycleCurve.Evaluate(progress2);
        
        if (anchorTransform.mountedTransform != null)
        {
          anchorTransform.mountedTransform.localPosition = new Vector3(0, Mathf.Lerp(floatingCycleRemapMin, floatingCycleRemapMax, ratio), 0);

          // Rotation range 0 to 8 at ratio 0.5 gives 4, and a random extra of 1.5 makes 5.5, which
          // the item's RotationModifier then scales.
          float rotationSpeed = Mathf.Lerp(rotationCycleRemapMin, rotationCycleRemapMax, ratio2) + anchorTransform.randRotation;

          if (anchorInfo.anchoredItem != null)
          {
            rotationSpeed *= anchorInfo.anchoredItem.RotationModifier;
          }
          
          Vector3 mountedOrientation = anchorTransform.mountedTransform.localRotation.eulerAngles;
          // The value is set as an absolute X Euler angle each frame, not added to the previous
          // angle; y and z are kept.
          mountedOrientation.x       = rotationSpeed;
      
          anchorTransform.mountedTransform.localRotation = Quaternion.Euler(mountedOrientation);
        }
    }
    
    private void UpdateSimulation(AnchorInfo anchorInfo)
    {
      var anchorTransform   = anchorInfo.anchorTransform;
      
      // simulation
      Vector3 camInternalPos = persistentContainerTransform.TransformPoint(anchorInfo.localPosition);
      
      var particle                        = anchorTransform.particle;

      Vector3 tcpDiff                     = camInternalPos - particle.position;
      // Distance 1 with a drag distance of 2 gives t = 0.5, and the curve turns this into the
      // damping k.
      float t                             = Mathf.Clamp01(Mathf.InverseLerp(0.0f, anchorPointDragMaxDist, tcpDiff.magnitude));
      float k                             = anchorPointDragCurve.Evaluate(t);

      // The step fraction is clamp01(deltaTime × speed) × (1 − k), so the particle never passes
      // the goal. At 1/60 s and speed 16 the fraction is about 0.267; with k = 0.25 the particle
      // covers about 0.2 of the gap. The speed comes from the item's CustomSpeedSimulation when
      // that returns a value, otherwise from anchorPointSimSpeed.
      particle.position                   = particle.position + tcpDiff * 
                              (Mathf.Clamp01(Time.deltaTime * (anchorInfo.anchoredItem.CustomSpeedSimulation(tcpDiff.magnitude) ?? anchorPointSimSpeed)) * (1f - k));
      
      // Moving the anchor transform also carries the mounted object, which is parented to it.
      anchorInfo.transform.position       = particle.position;
    }
  }
}
