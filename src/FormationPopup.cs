/*
 * Popup that lists every formation as a toggle and records the player's pick in SelectedFormation.
 * The toggles are built once from GameData on the first Show and reused on later calls. Show
 * switches on the toggle for the team's current formation. Element callbacks update the selection
 * as the player picks, and OnDisable switches the last pick back off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FormationPopup : BasePopup
{
    [SerializeField]
    private FormationElement m_elementTemplate;
    [SerializeField]
    private Transform m_elementsContainer;

    private List<FormationElement> m_elements = new List<FormationElement>();

    public string SelectedFormation { get; private set; }

    public void Show(Team team)
    {
        // Elements are created only when the list is empty, so reopening the popup does not
        // duplicate them.
        if (m_elements.Count == 0)
        {
            // Populate all formations
            foreach (TeamFormationData formationData in GameData.Instance.FormationsData)
            {
                var element = Instantiate(m_elementTemplate);
                element.transform.SetParent(m_elementsContainer, false);
                element.transform.localScale = Vector3.one;
                element.Setup(formationData);
                element.gameObject.SetActive(true);
                element.OnToggledCallback = OnElementToggled;
                m_elements.Add(element);
            }
        }

        SelectedFormation = team.Formation.ID;
        // The match is by formation ID: if the team's formation is "4-4-2", the element whose
        // Data.ID equals it is switched on.
        var selectedElement = m_elements.Find(x => x.Data.ID == SelectedFormation);
        selectedElement.GetComponent<Toggle>().isOn = true;

		AppController.Instance.googleAnalyticsV4.LogScreen ("FormationPopup");

		base.Show (null, null, null, null, true);
    }

    void OnDisable()
    {
        var selectedElement = m_elements.Find(x => x.Data.ID == SelectedFormation);
        selectedElement.GetComponent<Toggle>().isOn = false;
    }

    /// <summary>
    /// Only a toggle turning on changes the selection, so the off event from the previously chosen
    /// toggle leaves it alone.
    /// </summary>
    private void OnElementToggled(FormationElement element, bool toggled)
    {
        if (toggled)
        {
            SelectedFormation = element.Data.ID;
        }
    }
}
