/*
 * Declares marker attributes for Unity property drawers: two parameterless ones, and a min/max
 * slider that carries its range and is used on Vector2 fields such as the spawner's ranges.
 */
using System;
using UnityEngine;

namespace SplineArtist {

    public sealed class Attributes {

        #region Type Definitions

        public sealed class UpdateFlagsAttribute : PropertyAttribute {

            #region Constructors

            public UpdateFlagsAttribute() { }

            #endregion

        }

        public sealed class SplineAttribute : PropertyAttribute {

            #region Constructors

            public SplineAttribute() { }

            #endregion

        }

        /// <summary>
        /// Holds the slider's lower and upper limits; the Vector2 it marks, such as startEnd or
        /// randomScale, stores the chosen sub-range.
        /// </summary>
        public sealed class MinMaxSlider : PropertyAttribute {

            #region Fields

            public float min, max;

            #endregion

            #region Constructors

            public MinMaxSlider(float min, float max) {
                this.min = min;
                this.max = max;
            }

            #endregion

        }

        #endregion

    }

}
