using UnityEngine;
using UnityEngine.EventSystems;

//Use this script for 3d objects when you want to open your garage
namespace Jalnovio
{
	public class OpenGarage : MonoBehaviour {

		/// <summary>
		/// Click hook that only forwards to GameController and holds no state.
		/// </summary>
		public void OpenGarageClick()
		{
			GameController.Instance.OpenGarage();
		}
	}
}
