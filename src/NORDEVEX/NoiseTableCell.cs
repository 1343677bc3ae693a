/*
 * Generic struct holding four values of the same type T.
 */
using FlexFramework.Excel;
using UnityEngine;

namespace NORDEVEX
{
    public struct NoiseTableCell<T>
    {
        public T N00;
        public T N10;
        public T N01;
        public T N11;
    }
}
