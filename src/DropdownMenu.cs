/*
 * Simple dropdown: Start builds one button per Options entry inside a hidden container, and
 * clicking the component shows that container and hides the closed-state button. Choosing an entry
 * sets CurrentOption, and Update copies that option's text to the label every frame.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropdownMenu : HurtMonoBehavior, IPointerClickHandler, IPointerExitHandler
{
    public int CurrentOption = 0;
    public Text CurrentOptionText;
    public string[] Options;
    public GameObject MenuContainer;
    public GameObject ClosedButton;
    public GameObject DropdownButtonPrefab;

    void Start()
    {
        MenuContainer.SetActive(false);

        for (var i = 0; i < Options.Length; i++)
        {
            var optStr = Options[i];
            var dropdownButton = Instantiate(DropdownButtonPrefab);

            dropdownButton.transform.SetParent(MenuContainer.transform);

            var label = dropdownButton.GetComponentInChildren<Text>();
            label.text = optStr;

            var button = dropdownButton.GetComponent<Button>();

            // The copy is needed because a lambda capturing the for variable i would see its final
            // value, Options.Length, in every button.
            var option = i;
            button.onClick.AddListener(() => DoClick(option));
        }

        CurrentOption = 0;
    }

    void Update()
    {
        CurrentOptionText.text = Options[CurrentOption];
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        MenuContainer.SetActive(true);
        ClosedButton.SetActive(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void DoClick(int option)
    {
        // Only the index changes; the open container is not hidden here.
        CurrentOption = option;
    }
}
