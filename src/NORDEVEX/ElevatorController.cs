/*
 * Raises a cellar door from its start height to local y = 0 over duration seconds once StartMove
 * is called. During the ride it keeps the character pinned to the pivot and unable to move. While
 * rising, an emission curve drives the intensity on a per-instance material copy. On arrival it
 * snaps the door and character to y = 0, stops the creak, sets IsReady, restores camera damping,
 * resets enemy wandering, unlocks movement and raises OnReady. Awake resolves services, places the
 * door at its start, and gives every child renderer the same material copy.
 */
using System;
using System.Linq;
using NORDEVEX;
using NORDEVEX.FSM;
using UnityEngine;
using UnityEngine.AI;
using VContainer;

namespace NORDEVEX
{
    public class ElevatorController : MonoBehaviour
    {
        [SerializeField] private GameObject cellarDoorObj;
        [SerializeField] private Vector3 cellarStartPosition;
        /// <summary>
        /// Update moves the door only while this is true; StartMove sets it and arrival clears it.
        /// </summary>
        public bool canMove = false;
        [SerializeField] private float duration;
        [SerializeField] private GameObject pivot;
        [SerializeField] private Transform tunnel;
        
        private ICharacterActor _characterActor;
        private IEnemySpawner _enemySpawner;
        private ISoundPlayer _soundPlayer;
        
        [SerializeField] private AnimationCurve _emissionAnimation;
        [SerializeField] private Material _material;
        
        private Material _instanceMaterial;
        /// <summary>
        /// -1 means no creak sound is playing.
        /// </summary>
        private int _audioID = -1;
        private bool isReady = false;

        public bool IsReady { get => isReady; }

        public event Action OnReady;

        void Awake()
        {
            _characterActor = CoreLifetimeScope.SharedContainer.Resolve<ICharacterActor>();
            _enemySpawner = CoreLifetimeScope.SharedContainer.Resolve<IEnemySpawner>();
            _soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
            
            // Leaving HomeZone stops the creak, even in the middle of a ride.
            GameStateMachine.Instance.onStateExit += (StateID fromStateID, StateID toStateID) =>
            {
                if (fromStateID == StateID.HomeZone)
                {
                    StopSFX();
                }
            };
            
            cellarDoorObj.transform.localPosition = cellarStartPosition;
            
            // The character is placed on the pivot only if it already exists.
            if (_characterActor.IsCharacterInitialized)
            {
                _characterActor.SetPositionCharacter(pivot.transform.position);
            }
            

            isReady = false;

            if (_instanceMaterial == null)
            {
                _instanceMaterial = Instantiate(_material);
            }

            // Every child renderer shares one copy, so emission changes never touch the _material
            // asset.
            foreach (var r in GetComponentsInChildren<Renderer>().ToList())
            {
                r.material = _instanceMaterial;
            }
        }

        private void StopSFX()
        {
            if (_audioID != -1)
            {
                _soundPlayer.StopSound(_audioID);
                _audioID = -1;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!canMove || cellarDoorObj == null) return;
            
            ElevatorMove();
        }
        
        private void ElevatorMove()
        {

            // The door rises only while its local y is below 0; a start height of 0 or more goes
            // straight to the arrival branch on the first frame.
            if (cellarDoorObj.transform.localPosition.y < 0f)
            {
                // Example: a start y of -6 with duration 3 rises 2 units per second.
                float speed = (Mathf.Abs(cellarStartPosition.y)) / duration;
                Vector3 tempPos = cellarDoorObj.transform.localPosition;
                tempPos.y += speed * Time.deltaTime;
                cellarDoorObj.transform.localPosition = tempPos;

                // Runs from 0 at the start to 1 at the top. Example: y = -3 with start -6 gives
                // (-3 + 6) / 6 = 0.5.
                var normalizedValue = (tempPos.y - cellarStartPosition.y) / Mathf.Abs(cellarStartPosition.y);
                var intensity = _emissionAnimation.Evaluate(normalizedValue);
                _instanceMaterial.SetFloat("_EmissionIntensity", intensity);
                
                _characterActor.SetPositionCharacter(pivot.transform.position);
                _characterActor.IsMovementLocked = true;
            }
            else
            {
                if (_characterActor.CharacterTransform.position.y != 0.0f)
                {
                    var temp = _characterActor.CharacterTransform.position;
                    temp.y = 0.0f;
                    _characterActor.SetPositionCharacter(temp);
                }

                // The last frame's step can overshoot above 0, so the door is clamped back to 0.
                if (cellarDoorObj.transform.localPosition.y > 0)
                {
                    Vector3 pos = cellarDoorObj.transform.localPosition;
                    pos.y = 0;
                    cellarDoorObj.transform.localPosition = pos;
                }

                canMove = false;
                StopSFX();
                isReady = true;
                TAGameManager.Instance.SetVirtualCameraDamping(1f, 1.0f, 1.0f);
                // The emission is set to the curve's value at 1, its fully risen value.
                var intensity = _emissionAnimation.Evaluate(1f);
                _instanceMaterial.SetFloat("_EmissionIntensity", intensity);
                _enemySpawner.ResetWanderingBehaviourAfterElevator();
                _characterActor.IsMovementLocked = false;
                OnReady?.Invoke();
            }
        }

        
        public void StartMove()
        {
            canMove = true;
            // The ID is stored so StopSFX can stop this sound later.
            _audioID = _soundPlayer.PlayControllableSFXSound(GameSoundID.SFXDoorCreak, false, 0.1f, 0.2f);
            
            _enemySpawner.AddElevatorPosition(transform.position);
        }

        /// <summary>
        /// Creates the material copy if it does not exist yet, but does not assign it to renderers;
        /// only Awake does that.
        /// </summary>
        public void SetMaterialProperty(string property, Vector4 vector4)
        {
            if (_instanceMaterial == null)
            {
                _instanceMaterial = Instantiate(_material);
            }
            _instanceMaterial.SetVector(property, vector4);
        }
    }
}
