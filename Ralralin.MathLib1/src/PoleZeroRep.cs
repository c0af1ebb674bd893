/*
 * Holds a filter's poles and zeros in arrays of equal capacity, with counts of the entries in use.
 */
namespace Ralralin.MathLib1 {
    public struct PoleZeroRep {
        public complex[] poles;
        public complex[] zeros;
        public int numpoles;
        public int numzeros;

        public PoleZeroRep(int nbPoles) : this() {
            poles = new complex[nbPoles];
            zeros = new complex[nbPoles];
            numpoles = 0;
            numzeros = 0;
        }
    }
}
