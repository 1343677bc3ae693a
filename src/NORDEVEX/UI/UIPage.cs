/*
 * Shows a zero-based page index as one-based text and disables the arrow buttons at the first and
 * last page.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace NORDEVEX.UI
{
	public class UIPage : MonoBehaviour
	{
		[SerializeField] private Button btnLeft;
		[SerializeField] private Button btnRight;
		[SerializeField] private TextMeshProUGUI maxNumberPage;
		[SerializeField] private TextMeshProUGUI currentNumberPage;

		public Button BtnLeft => btnLeft;
		public Button BtnRight => btnRight;

		public void SetupUI(int _currentNumberPage, int _maxNumberPage)
		{
			maxNumberPage.text = _maxNumberPage.ToString();
			UpdateCurrentNumberPage(_currentNumberPage, _maxNumberPage);
		}

		public void UpdateCurrentNumberPage(int _currentNumberPage, int _maxNumberPage)
		{
			currentNumberPage.text = (_currentNumberPage + 1).ToString();
			// Example: with 3 pages, index 0 shows 1 with left disabled and index 2 shows 3 with
			// right disabled; with 1 page both arrows are disabled.
			btnLeft.interactable = (_currentNumberPage + 1 == 1) ? false : true;
			btnRight.interactable = (_currentNumberPage + 1 == _maxNumberPage) ? false : true;
		}
	}
}
