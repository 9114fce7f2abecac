using UnityEngine;
using UnityEngine.UI;

using Virtualis;

/// <summary>
/// Everything that is about instructions and guidance for the patient
/// </summary>
public class MessagesManager : MonoBehaviour
{
    public class MessageData
    {
        public string message;
    }

    /// <summary>
    /// This int represents the user's progression through the tutorial
    /// </summary>
    private int _tutorialSteps = 0;

    public int maxTutorialSteps = 12;

    public int maxTutorialStepsAfterAFail = 2;

    public Canvas canvas;
    public Text Label;
    public CurvedArrow curvedArrow;
    public Transform sustainCircle;
    public Image sustainCircleProgression;
    public Text scoreBoard;

    #region Unity Events

    private void Awake()
    {
        Label.text = "";
    }

    private void Start()
    {
        Singleton<GameManager>.Instance.events.OnTargetValueSustained.AddListener(()=>
        {
            // Each sustained hold advances the tutorial by one step.
            _tutorialSteps++;
        });
    }

    private void Update()
    {
        // update the progression (affichage des règles)
        canvas.transform.LookAt(2 * canvas.transform.position - Camera.main.transform.position);

        // message correspondant à la situation dans laquelle le patient se trouve
        MessageData messageData = GetData(Singleton<GameManager>.Instance.softwareState, Singleton<GameManager>.Instance.handDirection);

        // change le message
        Label.text = messageData.message;

        // Eviter des fonds de paneau vide
        Label.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(messageData.message));

        // Nécessaire à cause de la taille fixe que l'on a ajouté au textContentSizeFitter
        // pour éviter des coupures dans le texte quand son contenu change
        Label.transform.parent.GetComponent<RectTransform>().sizeDelta = Label.GetComponent<RectTransform>().sizeDelta + new Vector2(32, 32);

        // update dynamic guidance
        // Quand on doit placer l'avnat bras.
        bool activeArrow = Singleton<GameManager>.Instance.softwareState == GameManager.SoftwareState.HandMovement
            && (int)Singleton<GameManager>.Instance.handDirection % 2 == 0;
        if(activeArrow)
        {
            curvedArrow.transform.position = Singleton<GameManager>.Instance.ElbowTargetPosition;
            // Looking at the elbow plus the shoulder-to-elbow vector points the arrow along the
            // upper arm, away from the shoulder.
            curvedArrow.transform.LookAt(Singleton<GameManager>.Instance.ElbowTargetPosition
                + Singleton<GameManager>.Instance.ElbowTargetPosition - Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition);

            // pour ajuster l'angle affiché
            curvedArrow.radius = Singleton<CalibrationManager>.Instance.CalibratedForearmLength;
            int min = Mathf.FloorToInt(Variables.ForearmAngleMin);
            int max = Mathf.FloorToInt(Variables.ForearmAngleMax);
            // Moving toward the minimum runs the arrow from max to min, otherwise from min to max.
            curvedArrow.startAngle = Singleton<GameManager>.Instance.handDirection <= GameManager.HandDirection.HoldMin ? max : min;
            curvedArrow.endAngle = Singleton<GameManager>.Instance.handDirection <= GameManager.HandDirection.HoldMin ? min : max;

            // Mirrors the angles for the right arm. For example, 30 becomes 150.
            if (Singleton<CalibrationManager>.Instance.CalibratedHandSide == CalibrationManager.Side.Right)
            {
                curvedArrow.startAngle = 180 - curvedArrow.startAngle;
                curvedArrow.endAngle = 180 - curvedArrow.endAngle;
            }
        }

        bool activeCircle = Singleton<GameManager>.Instance.softwareState == GameManager.SoftwareState.HandMovement
           && (int)Singleton<GameManager>.Instance.handDirection % 2 == 1;
        if(activeCircle)
        {
            // cherche la place pour le bon hold
            if(Singleton<GameManager>.Instance.handDirection == GameManager.HandDirection.HoldMin)
            {
                sustainCircle.position = Singleton<GameManager>.Instance.GetHandTargetPosition(Variables.ForearmAngleMin);
            }
            else
            {
                sustainCircle.position = Singleton<GameManager>.Instance.GetHandTargetPosition(Variables.ForearmAngleMax);
            }

            // on oriente le cercle dans le sens de l'avant bras
            sustainCircle.LookAt(sustainCircle.position
                + (Singleton<GameManager>.Instance.ElbowTargetPosition - Singleton<CalibrationManager>.Instance.CalibratedShoulderPosition).normalized);
        }

        curvedArrow.gameObject.SetActive(activeArrow);
        sustainCircle.gameObject.SetActive(activeCircle);

        // As in LinearFeedback, a zero or negative duration shows a full circle.
        sustainCircleProgression.fillAmount = Variables.SustainDuration > 0 ? Singleton<GameManager>.Instance.sustainElapsedTime / Variables.SustainDuration : 1;

        // update the score
        scoreBoard.text = CastleBuilder.destroyedCastleCount.ToString("F0");
    }

    #endregion

    /// <summary>
    /// Main method which return the message data that fit to the actual user position in the software
    /// </summary>
    private MessageData GetData(
        GameManager.SoftwareState softwareState,
        GameManager.HandDirection handDirection
    )
    {
        MessageData data = new MessageData();
        switch (softwareState)
        {
            case GameManager.SoftwareState.CalibrationNeeded:
                data.message = PatientManager.GPv3.GetTranslation("calibration");
                break;
            case GameManager.SoftwareState.ElbowPlacement:
                // Going back to placement caps progress at maxTutorialSteps minus
                // maxTutorialStepsAfterAFail. With the defaults 12 and 2, a patient past step 10
                // drops back to 10, so a couple of messages reappear after a failure.
                _tutorialSteps = Mathf.Min(_tutorialSteps, maxTutorialSteps - maxTutorialStepsAfterAFail);

                data.message = PatientManager.GPv3.GetTranslation("elbowPlacement");
                break;
            case GameManager.SoftwareState.HandPlacement:
                _tutorialSteps = Mathf.Min(_tutorialSteps, maxTutorialSteps - maxTutorialStepsAfterAFail);

                data.message = PatientManager.GPv3.GetTranslation("handPlacement");
                break;
            case GameManager.SoftwareState.HandMovement:
                switch (handDirection)
                {
                    case GameManager.HandDirection.ToMin:
                        // The "ZZZ" placeholder takes a direction phrase picked by whether elbow
                        // abduction is above 45 degrees.
                        data.message = PatientManager.GPv3.GetTranslation("handMovement_toMinMax").Replace(
                            "ZZZ", PatientManager.GPv3.GetTranslation(Variables.ElbowAngle_Abduction > 45 ? "high_toMin" : "low_toMin")
                        );
                        break;
                    case GameManager.HandDirection.HoldMin:
                        data.message = PatientManager.GPv3.GetTranslation("handMovement_holdMin");
                        break;
                    case GameManager.HandDirection.ToMax:
                        data.message = PatientManager.GPv3.GetTranslation("handMovement_toMinMax").Replace(
                            "ZZZ", PatientManager.GPv3.GetTranslation(Variables.ElbowAngle_Abduction > 45 ? "high_toMax" : "low_toMax")
                        );
                        break;
                    case GameManager.HandDirection.HoldMax:
                        data.message = PatientManager.GPv3.GetTranslation("handMovement_holdMax");
                        break;
                }
                break;
        }

        // On affiche pas les messages d'aide lorsque training false
        if(!Variables.Tutorial)
        {
            return new MessageData{message=""};
        }

        // on affiche pas les messages d'aide lorsqu'on dépasse l'etape 12 du tutoriel
        if (_tutorialSteps >= maxTutorialSteps)
        {
            return new MessageData{message=""};
        }


        return data;
    }
}
