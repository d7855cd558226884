/*
 * Pans the camera with W, A, S and D at 15 units per second, scaled by frame time, once Movable is
 * set; keys held together add their moves, so a diagonal runs about 1.41 times faster.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    private float speed;
    public bool Movable;
    // Start is called before the first frame update
    void Start()
    {
        speed = 15f;
    }

    // Update is called once per frame
    void Update()
    {
        // GridManager sets Movable when a colour is picked, so the camera stays fixed while the
        // menu is shown.
        if (Movable)
        {
            if (Input.GetKey("w"))
            {
                transform.Translate(Vector3.up * Time.deltaTime * speed);
            }
            if (Input.GetKey("a"))
            {
                transform.Translate(Vector3.left * Time.deltaTime * speed);
            }
            if (Input.GetKey("s"))
            {
                transform.Translate(Vector3.down * Time.deltaTime * speed);
            }
            if (Input.GetKey("d"))
            {
                transform.Translate(Vector3.right * Time.deltaTime * speed);
            }
        }

    }
}
