using UnityEngine;

/// <summary>
/// Hovering vehicle: a downward ray pushes up harder the closer the ground is, plus forward thrust
/// and yaw torque.
/// </summary>
public class HoverMotor : MonoBehaviour
{

    private float powerInput;
    private float turnInput;
    private Rigidbody carRigidbody;

    public float speed = 90f;
    public float turnSpeed = 5f;
    public float hoverForce = 65f;
    public float hoverHeight = 3.5f;

    void Awake()
    {
        //Set the rigidbody we are going to be using
        carRigidbody = GetComponent<Rigidbody>();
    }

    void Update()
    {
        //Gather player input
        powerInput = Input.GetAxis("Vertical");
        turnInput = Input.GetAxis("Horizontal");
    }

    void FixedUpdate()
    {//The vehicle is hovering above the ground
        Ray _r = new Ray(transform.position, -transform.up);
        RaycastHit hit;
        if (Physics.Raycast(_r, out hit, hoverHeight) == true)
        {
            print(hit.transform.name);
            // 0 at hoverHeight, 1 at touching ground: at 1 unit with height 3.5, _uP is about
            // 0.71.
            float _uP = (hoverHeight - hit.distance) / hoverHeight;
            Vector3 _appliedHoverForce = Vector3.up * _uP * hoverForce;
            carRigidbody.AddForce(_appliedHoverForce, ForceMode.Acceleration);
        }

        //The vehicle is inputting to move forward
        carRigidbody.AddRelativeForce(0f, 0f, powerInput * speed);
        carRigidbody.AddRelativeTorque(0f, turnInput * turnSpeed, 0f);
    }
}
