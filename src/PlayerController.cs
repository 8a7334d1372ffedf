/*
 * First-person control through a CharacterController. Input callbacks store the latest move and
 * look vectors, and each frame Update first turns the body and pitches the camera, then moves
 * along the body's axes.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour
{
    float camVertRot = 0;

    public float walkSpeed = 1;
    public float sensitivity = 1;
    int networkID;
    CharacterController cc;
    Vector2 movementInput;
    Vector2 cameraInput;

    public Camera camera;
    public Vector2 cameraVerticalClamp;

    void Awake()
    {
        cc = GetComponent<CharacterController>();
    }
    void Update()
    {
        CameraMovementUpdate();
        MovementUpdate();
    }

    public void OnMove(InputValue value)
    {
        movementInput = value.Get<Vector2>();
    }
    public void OnCameraMove(InputValue value)
    {
        cameraInput = value.Get<Vector2>();
    }
    public void OnInteract()
    {
        Debug.Log("Interact!");
    }

    void MovementUpdate()
    {
        // Movement follows the body's current facing, so the yaw applied just before it already
        // counts.
        var direction = 
        transform.forward * movementInput.y + 
        transform.right * movementInput.x;
            
        // Multiplying by deltaTime gives walkSpeed units per second at full input.
        cc.Move(direction * walkSpeed * Time.deltaTime);
    }
    void CameraMovementUpdate()
    {
        transform.Rotate(Vector3.up, cameraInput.x * sensitivity);

        // Pitch builds up within the clamp: with limits (-80, 80), a current value of 75 and an
        // input of 10 gives 80. It is negated because a positive x Euler angle tilts the camera
        // down.
        camVertRot = Mathf.Clamp(camVertRot + cameraInput.y * sensitivity, cameraVerticalClamp.x, cameraVerticalClamp.y);
        camera.transform.localEulerAngles = new Vector3(-camVertRot, 0);
    }
}
