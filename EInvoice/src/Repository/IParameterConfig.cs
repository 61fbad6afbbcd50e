/*
 * Declares read, add, update and delete operations over parameter configuration records, each
 * taking a ParameterConfigVM, with the three writes reporting their outcome as a bool.
 */
using System.Collections.Generic;
using EInvoice.ViewModels;

namespace EInvoice.Repository
{
    interface IParameterConfig
    {
        IEnumerable<ParameterConfigVM> GetParameterConfig(ParameterConfigVM ParameterConfig);
        bool UpdateParameterConfig(ParameterConfigVM ParameterConfig);
        bool DeleteParameterConfig(ParameterConfigVM ParameterConfig);
        bool AddParameterConfig(ParameterConfigVM ParameterConfig);
    }

}
