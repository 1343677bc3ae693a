using System;
using DG.Tweening;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Moves the hero on the ground plane from the left stick (relative to the camera's heading)
    /// at the character's move speed, turns it toward the movement or, in twin-stick mode, toward
    /// the aim, and keeps the movement state other systems read: stationary, and how long it has
    /// run in a straight line.
    /// </summary>
    public class HeroMovement : MonoBehaviour
    {
        private const string HorizontalAxis = "Left Horizontal";
        private const string VerticalAxis = "Left Vertical";

        [SerializeField] private float defaultMoveSpeed = 5f;
        [SerializeField] private float rotationSharpness = 15f;
        [SerializeField] private float inputDeadZone = 0.1f;
        /// <summary>
        /// Turning more than this (cosine between the directions of two frames) restarts the
        /// straight-line timer.
        /// </summary>
        [SerializeField] private float straightLineTolerance = 0.95f;

        private Animator _animator;
        private bool _isStationary = true;
        private float _accelerationTimer;
        private Vector3 _lastMoveDirection;
        private Sequence _runSequence;
        private bool _isRunning;

        /// <summary>
        /// Raised on every frame the hero moves under the player's control.
        /// </summary>
        public event Action OnMovement;

        public bool IsStationary => _isStationary;

        /// <summary>
        /// The unit direction of the last move under the player's control; zero while stationary.
        /// </summary>
        public Vector3 MoveDirection => _isStationary ? Vector3.zero : _lastMoveDirection;

        /// <summary>
        /// Seconds the hero has been moving without turning.
        /// </summary>
        public float AccelerationTimer => _accelerationTimer;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void Update()
        {
            if (_isRunning)
            {
                return;
            }

            var direction = CanMove() ? ReadMoveDirection() : Vector3.zero;
            if (direction != Vector3.zero && Time.deltaTime > 0f)
            {
                Move(direction);
            }
            else
            {
                Stop();
            }

            UpdateFacing(direction);
        }

        private void OnDestroy()
        {
            _runSequence?.Kill();
        }

        /// <summary>
        /// The heading of the camera turned the other way, in degrees: stick input is turned by
        /// the negative of this to become a world direction.
        /// </summary>
        public float GetDirectionOffset()
        {
            var mainCamera = Camera.main;
            return mainCamera ? -mainCamera.transform.eulerAngles.y : 0f;
        }

        /// <summary>
        /// Where the mouse points on the hero's ground plane; straight ahead when there is no
        /// camera or the pointer misses the plane.
        /// </summary>
        public Vector3 GetCurrentLookTargetWorldPosition()
        {
            var mainCamera = Camera.main;
            if (mainCamera)
            {
                var plane = new Plane(Vector3.up, transform.position);
                var ray = mainCamera.ScreenPointToRay(Input.mousePosition);
                if (plane.Raycast(ray, out var enter))
                {
                    return ray.GetPoint(enter);
                }
            }

            return transform.position + transform.forward;
        }

        /// <summary>
        /// Pushes the hero out of the circle if it stands inside it.
        /// </summary>
        public void DenySpace(Vector3 position, float radius)
        {
            var offset = Flat(transform.position - position);
            var distance = offset.magnitude;
            if (distance >= radius)
            {
                return;
            }

            var outward = distance > 0.0001f ? offset / distance : -Flat(transform.forward).normalized;
            if (outward == Vector3.zero)
            {
                outward = Vector3.forward;
            }

            var target = position + outward * radius;
            transform.position = new Vector3(target.x, transform.position.y, target.z);
        }

        /// <summary>
        /// Pulls the hero back toward the circle at the speed if it stands outside it.
        /// </summary>
        public void ClampWithinSpace(Vector3 position, float radius, float speed)
        {
            var offset = Flat(transform.position - position);
            var distance = offset.magnitude;
            if (distance <= radius)
            {
                return;
            }

            var step = Mathf.Min(distance - radius, speed * Time.deltaTime);
            var target = transform.position - offset / distance * step;
            transform.position = new Vector3(target.x, transform.position.y, target.z);
        }

        /// <summary>
        /// Runs the hero to the position at the speed (facing where it runs when faceMovement is
        /// set), turns it to the rotation, then calls back. Player control is ignored meanwhile.
        /// </summary>
        public Sequence RunToLocation(Vector3 position, Quaternion rotation, float speed, Action onComplete,
            bool faceMovement)
        {
            _runSequence?.Kill();
            Stop();

            var distance = Flat(position - transform.position).magnitude;
            var runDuration = speed > 0f ? distance / speed : 0f;
            var turnDuration = 0.25f;

            var sequence = DOTween.Sequence();
            if (faceMovement && distance > 0.01f)
            {
                transform.rotation = Quaternion.LookRotation(Flat(position - transform.position));
            }

            SetAnimatorSpeed(runDuration > 0f ? 1f : 0f);
            sequence.Append(transform.DOMove(position, runDuration));
            var startRotation = transform.rotation;
            var turn = 0f;
            sequence.Append(DOTween.To(() => turn, x =>
            {
                turn = x;
                transform.rotation = Quaternion.Slerp(startRotation, rotation, x);
            }, 1f, turnDuration));
            sequence.AppendCallback(() =>
            {
                SetAnimatorSpeed(0f);
                _isRunning = false;
                _runSequence = null;
                onComplete?.Invoke();
            });
            _runSequence = sequence;
            _isRunning = true;
            return sequence;
        }

        /// <summary>
        /// The stick moves the hero in normal play only: not while the inventory between floors,
        /// a cleared stage or a pause has the game.
        /// </summary>
        private bool CanMove()
        {
            var input = UIGetInputRewired.Instance;
            if (input == null || input.StopInput)
            {
                return false;
            }

            var states = NORDEVEX.FSM.GameStateMachine.Instance;
            if (states != null && states.CurrentStateID != NORDEVEX.FSM.StateID.NORMAL)
            {
                return false;
            }

            var characterManager = CharacterManager.Instance;
            return characterManager == null || !(characterManager.IsMovementLocked || characterManager.IsHeroDead);
        }

        private Vector3 ReadMoveDirection()
        {
            var input = UIGetInputRewired.Instance;
            var axis = new Vector3(input.GetAxis(HorizontalAxis), 0f, input.GetAxis(VerticalAxis));
            if (axis.magnitude < inputDeadZone)
            {
                return Vector3.zero;
            }

            if (axis.magnitude > 1f)
            {
                axis = axis.normalized;
            }

            return Quaternion.Euler(0f, -GetDirectionOffset(), 0f) * axis;
        }

        private void Move(Vector3 direction)
        {
            var speed = MoveSpeed();
            transform.position += direction * (speed * Time.deltaTime);

            var heading = direction.normalized;
            if (_isStationary || Vector3.Dot(heading, _lastMoveDirection) < straightLineTolerance)
            {
                _accelerationTimer = 0f;
            }
            else
            {
                _accelerationTimer += Time.deltaTime;
            }

            _lastMoveDirection = heading;
            _isStationary = false;
            SetAnimatorSpeed(SpeedMultiplier());
            OnMovement?.Invoke();
        }

        private void Stop()
        {
            _isStationary = true;
            _accelerationTimer = 0f;
            SetAnimatorSpeed(0f);
        }

        private void UpdateFacing(Vector3 moveDirection)
        {
            var lookDirection = moveDirection;
            var characterManager = CharacterManager.Instance;
            if (characterManager != null && characterManager.IsCharacterInitialized && characterManager.IsTwinStickMode &&
                UIGetInputRewired.Instance != null)
            {
                // In twin-stick mode the weapons only fire ahead, so the hero faces its aim.
                lookDirection = Flat(characterManager.CurrentAimingTarget - transform.position);
            }

            if (lookDirection.magnitude < 0.01f || Time.deltaTime <= 0f)
            {
                return;
            }

            var targetRotation = Quaternion.LookRotation(lookDirection.normalized);
            var t = Mathf.Clamp01(rotationSharpness * Time.deltaTime);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, t);
        }

        private float MoveSpeed()
        {
            var characterManager = CharacterManager.Instance;
            if (characterManager != null && characterManager.IsCharacterInitialized)
            {
                return characterManager.MoveSpeed;
            }

            return defaultMoveSpeed;
        }

        private float SpeedMultiplier()
        {
            var characterManager = CharacterManager.Instance;
            return characterManager != null && characterManager.IsCharacterInitialized
                ? characterManager.MoveSpeedMultiplier
                : 1f;
        }

        private void SetAnimatorSpeed(float value)
        {
            if (_animator)
            {
                _animator.SetFloat("MoveSpeed", value);
            }
        }

        private static Vector3 Flat(Vector3 vector)
        {
            return new Vector3(vector.x, 0f, vector.z);
        }
    }
}
