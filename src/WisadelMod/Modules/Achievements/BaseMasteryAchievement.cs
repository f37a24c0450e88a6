/*
 * Grants a mastery achievement when a client's run ends in a win or an obliteration on a hard
 * enough difficulty. It listens for game over only while the body requirement holds, and stops
 * listening when that requirement breaks. Because of this, only runs played as
 * RequiredCharacterBody are checked.
 */
using RoR2;
using RoR2.Achievements;

namespace WisadelMod.Modules.Achievements
{
    /// <summary>
    /// Granted when a run ends in a win or an obliteration as RequiredCharacterBody, on a
    /// difficulty that scales at least RequiredDifficultyCoefficient.
    /// </summary>
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }

        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex(RequiredCharacterBody);
        }

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onClientGameOverGlobal += OnClientGameOverGlobal;
        }

        public override void OnBodyRequirementBroken()
        {
            Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
            base.OnBodyRequirementBroken();
        }

        private void OnClientGameOverGlobal(Run run, RunReport runReport)
        {
            GameEndingDef ending = runReport.gameEnding;
            // The test reads as "no ending, or (not a win and not obliteration)", so a null ending
            // and any other loss both return early.
            if (!ending || !ending.isWin && ending != RoR2Content.GameEndings.ObliterationEnding) return;

            // Compares the run's difficulty scaling value: a coefficient of 3 passes a difficulty
            // scaling 3.5 but not one scaling 2.
            if (DifficultyCatalog.GetDifficultyDef(runReport.ruleBook.FindDifficulty()).scalingValue >= RequiredDifficultyCoefficient) Grant();
        }
    }
}
