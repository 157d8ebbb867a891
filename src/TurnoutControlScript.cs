/*
 * Switches a turnout between main and branch. Each button press flips turnoutMain, and SetMain or
 * SetBranch sets the animator's "Main" flag, activates that route's collider and stop, and colours
 * the button green or red. The button is disabled while anything is inside the trigger, and Awake
 * starts the turnout on main.
 */
using UnityEngine;
using UnityEngine.UI;

public class TurnoutControlScript : MonoBehaviour
{
    public Button controlButton;
    public GameObject mainCollider;
    public GameObject branchCollider;
    public BoxCollider mainStop;
    public BoxCollider branchStop;
    public BoxCollider occupiedTrigger;
    private bool turnoutMain;
    private Animator anim;

    void Awake ()
    {
        anim = GetComponentInChildren <Animator>();
        SetMain();
    }

    public void ControlButtonPressed ()
    {
        if (turnoutMain)
        {
            SetBranch();
        }
        else
        {
            SetMain();
        }
    }

    private void OnTriggerEnter (Collider other)
    {
        controlButton.enabled = false;
    }
    private void OnTriggerStay (Collider other)
    {
        controlButton.enabled = false;
    }
    /// <summary>
    /// Exit re-enables the button even if another collider is still inside; OnTriggerStay disables
    /// it again on its next call.
    /// </summary>
    private void OnTriggerExit (Collider other)
    {
        controlButton.enabled = true;
    }

    private void SetMain()
    {
        turnoutMain = true;
        anim.SetBool ("Main", true);
        mainCollider.SetActive(true);
        branchCollider.SetActive(false);
        mainStop.enabled = true;
        branchStop.enabled = false;
        controlButton.image.color = Color.green;
    }

    private void SetBranch()
    {
        turnoutMain = false;
        anim.SetBool("Main", false);
        mainCollider.SetActive(false);
        branchCollider.SetActive(true);
        mainStop.enabled = false;
        branchStop.enabled = true;
        controlButton.image.color = Color.red;
    }
}
