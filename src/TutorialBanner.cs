using UnityEngine;

/// <summary>
/// Runs conditional actions similar to a timer that are useful for tutorial banners. Those banners
/// need to be runtime declared, since some of them will become visible after more complex events occured.
/// </summary>
public class TutorialBanner : MonoBehaviour
{
    public DestroyMode Mode;
    public float TimeLeft;
    public NodeUnit Unit;
    public Network Net;

    public enum DestroyMode
    {
        Forever, /* never die */
        Timed, /* timer, then destroy */
        UnitTaken, /* check if unit has been taken */
        NetDown /* check if network has gone down eventually */
    }
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        switch (Mode)
        {
            case DestroyMode.Forever:
                break;
            case DestroyMode.Timed:
                // Timed mode destroys the whole banner object at or below zero, including when
                // TimeLeft starts non-positive.
                TimeLeft -= Time.deltaTime;
                if (TimeLeft <= 0)
                {
                    Destroy(gameObject);
                }

                break;
            case DestroyMode.UnitTaken:
                // Once the given network owns the unit, the banner lingers two more seconds before
                // removal instead of vanishing at once.
                if (Unit.Owner == Net)
                {
                    Mode = DestroyMode.Timed;
                    TimeLeft = 2.0f;
                }
                break;
            case DestroyMode.NetDown:
                // Same two-second delay after the network is reported dead.
                if (Net.CurrentlyDead())
                {
                    Mode = DestroyMode.Timed;
                    TimeLeft = 2.0f;
                }

                break;
        }
    }
}
