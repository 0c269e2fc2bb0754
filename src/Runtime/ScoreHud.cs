/*
 * Shows the match score as "Left : Right", for example "3 : 5". While enabled it follows
 * OnScoreChanged, and it draws the current score when it is enabled, so it is also correct when
 * enabled mid-match. With no match or no text assigned it does nothing.
 */
using TMPro;
using UnityEngine;
using Volleyball.Physics;

namespace Volleyball.Runtime
{
    public class ScoreHud : MonoBehaviour
    {
        [SerializeField] private MatchController match;
        [SerializeField] private TMP_Text scoreText;

        private void OnEnable()
        {
            if (match != null)
            {
                match.OnScoreChanged += UpdateText;
                UpdateText(match.Score);
            }
        }

        private void OnDisable()
        {
            if (match != null) match.OnScoreChanged -= UpdateText;
        }

        private void UpdateText(ScoreState score)
        {
            if (scoreText != null)
                scoreText.text = $"{score.Left} : {score.Right}";
        }
    }
}
