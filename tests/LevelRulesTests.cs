/*
 * Checks the rules of a level run from end to end. Each test boots a fresh game, plays a level
 * through the LevelTests helpers, forces a state (fuel, position, rotation, statistics or a
 * contact) and reads the saved player or the results menu. The small private helpers each play one
 * run and return one number or text, so a test can compare several runs in a row. Runs within one
 * test share the player saved by the earlier ones, and the coefficient and kept-best checks rely
 * on that.
 */
using System;
using System.Text.RegularExpressions;
using Assets;
using UnityEngine;
using Xunit;
using static Tests.LevelTests;

namespace Tests
{
    /// <summary>
    /// The rules a level run rests on: how it ends, stars, money, the score coefficient, progress
    /// kept, enemies' lives, obstacles' terminal velocity and the flip bands.
    /// </summary>
    public class LevelRulesTests
    {
        /// <summary>
        /// Plays level 1 with car 1, ends it as the action does, and gives the reason shown; the
        /// run must end once.
        /// </summary>
        private static string EndReason(Action<LevelManager, CarView> end)
        {
            var level = Play(1, 1);
            var log = Logged(() =>
            {
                end(level, Car(level));
                WaitForResults(level);
                // Twenty more frames after the results show give a second end the chance to log
                // another levelComplete event, which the count below would catch.
                Engine.Step(20);
            });
            // Exactly one match: a run ended by two causes at once must still be reported once.
            Assert.Single(Regex.Matches(log, "event levelComplete "));
            return level._completionMenu._reasonText.text;
        }

        [Fact]
        public void FuelFlippingDestructionAndStandingStillEachEndTheRunOnceAndAFinishMetWithThemCountsAsTheFinish()
        {
            Boot();
            // Fuel at zero with the car left where it starts ends the run as a loss.
            Assert.Equal("Out of fuel", EndReason((level, car) => Controller(level)._fuel = 0));
            var money = Game.Player.Currency.Money;
            Assert.Equal("Level complete", EndReason((level, car) =>
            {
                level.Statistics.Score = 100;
                Controller(level)._fuel = 0;
                car.Body.position = new Vector2(level.Args._value2._winXCoordinate, 0);
            }));
            Assert.Equal(100, Game.Player.Currency.Money - money);
            Assert.Equal("Car overturned", EndReason((level, car) =>
            {
                // The chassis touching the road at 180 degrees, upside down, is what ends the run
                // as overturned.
                car.Body.rotation = 180;
                Physics.SimulateContact("OnCollisionEnter2D", Chassis(level), level._levelView.gameObject);
            }));
            Assert.Equal("Car destroyed", EndReason((level, car) => Hit(Chassis(level), Obstacle(level, "Mine"))));
            Assert.Equal("Too slow", EndReason((level, car) =>
            {
                // Standing still for 245 frames, 4.9 seconds at 50 frames a second; the assert
                // below shows the wheels are not yet held with the infinite torque seen after a
                // finish.
                Engine.Step(245);
                Assert.True(car.FrontWheelJoint.motor.maxMotorTorque < float.PositiveInfinity);
            }));
        }

        /// <summary>
        /// Plays level 1 with car 1, sets its statistics, finishes it, and reads the stars saved
        /// for level 1.
        /// </summary>
        private static byte StarsAfterAFinishWith(Action<LevelManager.LevelStatistics> stats)
        {
            var level = Play(1, 1);
            stats(level.Statistics);
            Finish(level);
            return Game.Player.Levels[1]._stars;
        }

        [Fact]
        public void StarsComeForTheFlipsAllZombiesAndAParatrooper()
        {
            Boot();
            // Two of the level's three zombies and no flip earn nothing.
            Assert.Equal(0, StarsAfterAFinishWith(s => s.Roadkills = 2));
            Assert.Equal(1, StarsAfterAFinishWith(s => s.Flips = 1));
            Assert.Equal(2, StarsAfterAFinishWith(s =>
            {
                s.Flips = 1;
                s.Roadkills = 3;
            }));
            // One star each for a flip, for all three zombies and for a paratrooper kill.
            Assert.Equal(3, StarsAfterAFinishWith(s =>
            {
                s.Flips = 1;
                s.Roadkills = 3;
                s.ParatrooperKills = 1;
            }));
        }

        /// <summary>
        /// Ends the run out of fuel at x 0 and returns the money the run added, so between calls
        /// only the score, the car and the level vary.
        /// </summary>
        private static int MoneyFor(int levelId, int carId, uint score)
        {
            var money = Game.Player.Currency.Money;
            var level = Play(levelId, carId);
            level.Statistics.Score = score;
            RunOutOfFuelAt(level, 0);
            return Game.Player.Currency.Money - money;
        }

        [Fact]
        public void MoneyIsTheScoreByTheCarsCoefficientOrAQuarterWithAnotherCar()
        {
            Boot();
            // A score of 100 times car 1's coefficient of 0.5 pays 50.
            Game.Player.Cars[1]._carScoreCoefficient = 0.5f;
            Assert.Equal(50, MoneyFor(1, 1, 100));
            // Car 2 on level 1 pays a quarter of 100.
            Assert.Equal(25, MoneyFor(1, 2, 100));
            // The currency multiplier doubles that to 50.
            Game.Player.Currency._currencyMultiplier = true;
            Assert.Equal(50, MoneyFor(1, 2, 100));
            // Level 0, the tutorial, pays nothing whatever the score.
            Assert.Equal(0, MoneyFor(0, 0, 100));
        }

        /// <summary>
        /// Runs level 1 with car 1 out of fuel at x and reads car 1's saved coefficient; calls
        /// within one test share that value.
        /// </summary>
        private static float CoefficientAfterARunTo(float x)
        {
            RunOutOfFuelAt(Play(1, 1), x);
            return Game.Player.Cars[1]._carScoreCoefficient;
        }

        [Fact]
        public void TheScoreCoefficientFallsWithTheDistanceDrivenAndKeepsItsLowest()
        {
            Boot();
            // At 29 the coefficient stays 1, at 50 it falls to 0.5, at 90 it falls to 0.25, and a
            // later, shorter run to 10 leaves it at the lowest value reached.
            Assert.Equal(1, CoefficientAfterARunTo(29));
            Assert.Equal(0.5f, CoefficientAfterARunTo(50));
            Assert.Equal(0.25f, CoefficientAfterARunTo(90));
            Assert.Equal(0.25f, CoefficientAfterARunTo(10));
        }

        [Fact]
        public void ALossKeepsTheBestCountsButOnlyAFinishSetsTheTimeAndUnlocks()
        {
            Boot();
            var level = Play(1, 1);
            // A loss at x 50 with two kills, a flip and a paratrooper kill.
            level.Statistics.Roadkills = 2;
            level.Statistics.Flips = 1;
            level.Statistics.ParatrooperKills = 1;
            RunOutOfFuelAt(level, 50);
            var entry = Game.Player.Levels[1];
            // The counts are kept although the run was lost, while the stars, time, replay and
            // unlocks stay as on a first run.
            Assert.Equal(new[] { 2, 1, 1 }, new[] { entry._kills, entry._flips, entry._sky });
            Assert.Equal(0, entry._stars);
            Assert.Equal(0, entry._time);
            Assert.False(entry.HasReplay);
            Assert.False(Game.Player.Levels[2]._open);
            Assert.False(Game.Player.Cars[2]._isAvailable);

            level = Play(1, 1);
            level.Statistics.Roadkills = 1;
            // 200 frames plus Play's 2 are just over four seconds at 50 a second, one past the
            // three second countdown, so the finish time is above 0.
            Engine.Step(200);
            Finish(level);
            // The finish had only one kill, so the kept best of 2 is not lowered.
            Assert.Equal(new[] { 2, 1, 1 }, new[] { entry._kills, entry._flips, entry._sky });
            Assert.True(entry._time > 0);
            Assert.True(entry.HasReplay);
            Assert.True(Game.Player.Levels[2]._open);
            Assert.True(Game.Player.Cars[2]._isAvailable);
        }

        [Fact]
        public void AZingerTakesFourBulletsAndDestroysTheCarItTouches()
        {
            Boot();
            var level = Play(2, 2);
            var zinger = Obstacle(level, "Zinger");
            // Three hits only strip the armor: the zinger is still an Enemy and no kill is
            // counted.
            for (int i = 0; i < 3; i++)
            {
                Shoot(zinger);
            }
            Engine.Step();
            Assert.NotNull(zinger.GetComponent<Enemy>());
            Assert.False(zinger.transform.Find("Armor").gameObject.activeSelf);
            Assert.Equal(0u, level.Statistics.Roadkills);

            // Touching the zinger while it is still alive destroys the car.
            Hit(Chassis(level), zinger);
            Engine.Step();
            Assert.False(Car(level).gameObject.activeSelf);

            // The fourth bullet kills it even after the car is gone, counting a roadkill worth 30
            // points.
            Shoot(zinger);
            Assert.Equal(1u, level.Statistics.Roadkills);
            Assert.Equal(30u, level.Statistics.Score);
        }

        [Fact]
        public void AnObstacleBreaksAboveItsTerminalVelocityAndSlowsTheCarLessWithAPlow()
        {
            Boot();
            var level = Play(1, 1);
            var car = Car(level);
            var box = Obstacle(level, "Box");
            var normal = box.transform.Find("Normal").gameObject;

            // A slow forward speed, and a reverse speed as large as the forward speed that breaks
            // the box, leave the box whole and the car's speed unchanged.
            foreach (var speed in new[] { 2f, -5f })
            {
                car.Body.velocity = new Vector2(speed, 0);
                Hit(Chassis(level), box);
                Assert.True(normal.activeSelf);
                Assert.Equal(speed, car.Body.velocity.x);
            }
            // Forward at 5 breaks the box and slows the car to 4.
            car.Body.velocity = new Vector2(5, 0);
            Hit(Chassis(level), box);
            Assert.False(normal.activeSelf);
            Assert.True(box.transform.Find("Broken").gameObject.activeSelf);
            Assert.Equal(4, car.Body.velocity.x, 3);

            // With plow level 1 the same hit leaves 4.5.
            Game.Player.Cars[1]._customizationLevels[Customization.ID.Plow] = 1;
            level = Play(1, 1);
            Car(level).Body.velocity = new Vector2(5, 0);
            Hit(Chassis(level), Obstacle(level, "Box"));
            Assert.Equal(4.5f, Car(level).Body.velocity.x, 3);
        }

        [Fact]
        public void OnlyAWholeTurnThroughBothBandsInTheAirCountsAFlip()
        {
            Boot();
            var level = Play(1, 1);
            var car = Car(level);
            var road = level._levelView.gameObject;
            var front = car.FrontWheelJoint.connectedBody.transform.GetChild(0).gameObject;
            var rear = car.RearWheelJoint.connectedBody.transform.GetChild(0).gameObject;

            // One wheel off the ground is no flight.
            Physics.SimulateContact("OnCollisionExit2D", front, road);
            Turn(car, 90, 200, 350);
            Assert.Equal(0u, level.Statistics.Flips);

            Physics.SimulateContact("OnCollisionExit2D", rear, road);
            // Half a turn and back again.
            Turn(car, 90, 200, 90, 350);
            Assert.Equal(0u, level.Statistics.Flips);
            // A whole turn backwards.
            Turn(car, 270, 120, 10);
            Assert.Equal(1u, level.Statistics.Flips);
        }
    }
}
