/*
 * An empty SplineExtension subclass; it adds no members or behaviour.
 */
namespace SplineArtist {

    public class CinemachineSplinePath : SplineExtension {

        #region Constructors

        public CinemachineSplinePath() { }

        #endregion

    }

}
