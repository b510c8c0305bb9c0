/*
 * Evaluates a comparison between two scene values by operator; any exception, including the one
 * thrown for an operator it does not handle, is printed to the console and the result stays false.
 */
using System;

namespace syvelin.Eden
{
    public class SceneMath
    {
        public enum EOperands
        {
            Equal,
            EqualLower,
            EqualGreather,
            Lower,
            Greather,
        }

        public static bool SimpleLogic(EOperands eOperand, object val0, object val1)
        {
            bool bReturn = false;
            try
            {
                switch (eOperand)
                {
                    case EOperands.Equal:
                        // Compares the text forms, so 1 and "1" are equal; a null value throws and
                        // yields false.
                        bReturn = val0.ToString() == val1.ToString();
                        break;
                    default:
                        throw new syvelinException(EError.NotImplemented, "Operand " + eOperand.ToString() + " not implemented");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
            }

            return bReturn;
        }
    }
}
