/*
 * Declares a single-method callback contract that receives a response string.
 */
using System;

namespace TelveLix
{
    public interface IMPOS
    {
        void onResponse(String response);
    }
}
