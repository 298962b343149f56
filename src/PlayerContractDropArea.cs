/*
 * Accepts a contract dragged onto it and asks the user to apply that contract to the player shown
 * in the linked contract panel, logging a design event when the request answers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlayerContractDropArea : MonoBehaviour, IDropHandler
{
	[SerializeField]
	private PlayerContractPanel m_contractPanel;

	public void OnDrop( PointerEventData eventData )
	{
		if( ContractElement.s_draggingContract != null )
		{
			var contractId = ContractElement.s_draggingContract.Contract.ID;
			User.Instance.ApplyContractToPlayer( contractId, m_contractPanel.PlayerInstance.ID, (bool res) => {

				GameAnalyticsSDK.Events.GA_Design.NewEvent( string.Format("Contracts:Team:{0}", contractId ) );


			});
			// Drag state is reset straight away, before the apply request answers.
			ContractElement.s_draggingContract.ResetDrag();
		}
	}
}
