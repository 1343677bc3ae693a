/*
 * Builds and animates a list of run statistics each time the panel is enabled. OnEnable creates
 * one hidden row per entry in statisticsTypes and gives it a name string and the value 0. It then
 * fills in real values from the level spawner, inventory manager, statistic tracker and game state
 * services resolved in Awake. After delayBeforeShowStatistics it plays a staggered show sequence.
 * OnDisable kills that sequence by its id and clears the rows, so every enable rebuilds them from
 * current values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NORDEVEX;
using NORDEVEX.UI;
using DG.Tweening;
using UnityEngine;
using VContainer;

namespace NORDEVEX.UI
{
	public class StatisticsPanel : MonoBehaviour
	{
		[SerializeField] private StatisticsValue statisticsValuePrefab;
		[SerializeField] private Transform contentStatistics;

		[Header("Statistics")] [SerializeField]
		private List<StatisticsType> statisticsTypes = new List<StatisticsType>();

		private CharacterManager characterManager;
		private ILevelSpawner _levelSpawner;
		private IInventoryManager _inventoryManager;
		private IStatisticTracker _statisticTracker;
		private IGameStateProvider _gameStateProvider;
		private List<StatisticsValue> statisticsValues = new List<StatisticsValue>();

		[Header("Tween Statistics")] 
		[SerializeField] private float delayBeforeShowStatistics;
		[SerializeField] private float durationStatisticsDelay = 0.1f;
		[SerializeField] private float durationStatisticsValue;
		[SerializeField] private Ease statisticsValueEase = Ease.Linear;
		[SerializeField] private float statisticsSlideDuration = 0.2f;
		[SerializeField] private Ease statisticsSlideEase = Ease.Linear;
		/// <summary>
		/// Built once per enable; OnDisable resets it, so the next enable builds a sequence for the
		/// new rows.
		/// </summary>
		private Sequence sequence;
		/// <summary>
		/// Id given to the sequence so OnDisable can kill it.
		/// </summary>
		private Guid uid;

		private void Awake()
		{
			characterManager = FindObjectOfType<CharacterManager>();
			_levelSpawner = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<ILevelSpawner>();
			_inventoryManager = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<IInventoryManager>();
			_statisticTracker = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<IStatisticTracker>();
			_gameStateProvider = NORDEVEX.CoreLifetimeScope.SharedContainer.Resolve<IGameStateProvider>();
		}

		private void OnEnable()
		{
			InitStatistics();
		}

		private void OnDisable()
		{
			// false kills the sequence without completing it, leaving the rows where they are when
			// the panel is disabled.
			DOTween.Kill(uid, false);
			sequence = null;
			statisticsValues.Clear();
			contentStatistics.transform.ClearChildren(true);
		}

		private void ShowStatistics()
		{
			// With no configured types there is nothing to show and no coroutine starts.
			if (statisticsValues.Count <= 0)
			{
				return;
			}
			
			UpdateStatisticsValues();
			StartCoroutine(DelayShowStatisticsPanel());
		}

		private void UpdateStatisticsValues()
		{
			foreach (var statisticsValue in statisticsValues)
			{
				var value = Resolve(statisticsValue.Type);
				statisticsValue.SetValue(value);
			}
		}

		private string Resolve(StatisticsType type)
		{
			string value = "";
			
			if (type == StatisticsType.Stage)
			{
				// One is added, so a CurrentLevel of 0 shows as 1.
				var stageNumber = _levelSpawner.CurrentLevel + 1;
				value = stageNumber.ToString();
			}
			else if (type == StatisticsType.InventoryExpanded)
			{
				value = _inventoryManager.AllCellUnLockInventory().ToString();
			}
			else if (type == StatisticsType.EnemyDefeated)
			{
				var enemyDefeated = _statisticTracker.KillCount;
				value = NumberToText(enemyDefeated);
			}
			else if (type == StatisticsType.TotalDamage)
			{
				value = NumberToText(_statisticTracker.TotalDamageInARun);
			}
			else if (type == StatisticsType.GoldEarned)
			{
				value = NumberToText(_statisticTracker.GoldEarned);
			}
			else if (type == StatisticsType.Runtime)
			{
				// Seconds are rounded and shown as minutes and seconds with two digits each: 125.6
				// becomes 126 and shows as 02:06. Minutes never roll into hours, so 3725 shows as
				// 62:05.
				var runTime = Mathf.RoundToInt(_gameStateProvider.RunTime);
				
				value = $"{runTime / 60:00}:{runTime % 60:00}";
			}
			else if (type == StatisticsType.Difficulty)
			{
				var difficultyModifierData = _gameStateProvider.CurrentDifficultyModifier;
				if (difficultyModifierData)
				{
					// Wraps the name in a TextMeshPro rich-text color tag built from the
					// modifier's color.
					value = "<color=#" + (difficultyModifierData.color.ColorToHex() ?? "") + ">" + difficultyModifierData.NameUI + "</color>";
				}
				else
				{
					return "I";
				}
			}
			
			// A type that matches no branch, or a branch that leaves the string empty, shows 0.
			return value == "" ? "0" : value;
		}
		
		private string NumberToText(float numberFloat)
		{
			// The cast truncates toward zero, so 1234.9 becomes 1234, and N0 then adds the current
			// culture's group separators, for example 1,234.
			var numberInt = (int)numberFloat;
				
			return string.Format("{0:N0}", numberInt);
		}

		private void InitStatistics()
		{
			foreach (var type in statisticsTypes)
			{
				var statistics = Instantiate(statisticsValuePrefab, contentStatistics);
				statistics.Type = type;

				statistics.Hide();
				
				// The name passed to SetName is Statistics_Name_ followed by the enum name, for
				// example Statistics_Name_Stage.
				var textValue = "Statistics_Name_" + type.ToString();
				statistics.SetName(textValue);
				statistics.SetValue("0");
				
				statisticsValues.Add(statistics);
			}
			
			ShowStatistics();
		}

		private void HideStatistics()
		{
			if (statisticsValues.Count <= 0)
			{
				return;
			}

			// Hides every row without stopping the sequence.
			foreach (var statistics in statisticsValues)
			{
				statistics.Hide();	
			}
		}

		private void TweenStatistics()
		{
			// index starts at -1, so the first row gets 0 and is appended while every later row is
			// joined.
			var index = -1;
			if(sequence == null)
			{
				sequence = DOTween.Sequence();
				
				foreach (var statistics in statisticsValues)
				{
					index++;

					if (index <= 0)
					{
						sequence.Append(statistics.Show(durationStatisticsValue, statisticsValueEase,
							statisticsSlideDuration, statisticsSlideEase));
					}
					else
					{
						// Join places each child sequence at the start of the first row's show,
						// and its interval delays it by durationStatisticsDelay times its index;
						// with 0.1, the third row starts 0.2 seconds after the first.
						var childSequence = DOTween.Sequence();
						childSequence.AppendInterval(durationStatisticsDelay * index);
						childSequence.Append(statistics.Show(durationStatisticsValue, statisticsValueEase, statisticsSlideDuration, statisticsSlideEase));
				
						sequence.Join(childSequence);
					}
				}
				
				uid = Guid.NewGuid();
				sequence.id = uid;
			}
			
			// Play is outside the null check, so a second call replays the existing sequence
			// instead of building another.
			sequence.Play();
		}

		private IEnumerator DelayShowStatisticsPanel()
		{
			// WaitForSeconds uses scaled time, so a time scale of zero keeps the rows hidden.
			yield return new WaitForSeconds(delayBeforeShowStatistics);
			TweenStatistics();
		}
	}
}
