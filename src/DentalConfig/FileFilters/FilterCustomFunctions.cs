/*
 * Declares how custom file-filter functions are found and run. A resolver maps a function id to a
 * provider, and the provider lists files for a working folder and a project id. The factory builds
 * handlers, with or without an input file, and helpers that filter files and give them readable
 * names. The service mirrors the factory's calls and adds translation of a function id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig.FileFilters
{
    public delegate IEnumerable<string> FilterCustomFunctionFileProvider(string workingDir, string projectId);

    public delegate FilterCustomFunctionFileProvider FilterCustomFunctionResolver(string customFunctionId);

    public interface IFilterCustomFunctionHandler
    {
        IEnumerable<string> GetFilesRequired();
        /// <summary>
        /// Asynchronous: the token lets a caller cancel, and the progress callback receives double
        /// values while the final list is built.
        /// </summary>
        Task<List<string>> GetFinalFiles(CancellationToken ct, IProgress<double> progress);
    }

    public interface IFilterCustomFunctionHandlerFactory
    {
        IFilterCustomFunctionHandler Create(string customFunctionId, string basedir, string projectId);
        /// <summary>
        /// Same as the first overload, plus an input file.
        /// </summary>
        IFilterCustomFunctionHandler Create(string customFunctionId, string basedir, string projectId, string inputFile);
        IFilterCustomFunctionHandlerHelper CreateHelper(string customFunctionId);
    }

    public interface IFilterCustomFunctionHandlerHelper
    {
        IEnumerable<string> FilterInputFiles(IEnumerable<string> files);
        string GetHumanReadableName(string file);
        IEnumerable<string> FilterDependentFiles(string inputFile, IEnumerable<string> dependentFiles);
        bool RequiresExternalInputFile { get; }
    }

    public interface IFilterCustomFunctionService
    {
        IFilterCustomFunctionHandler GetFilterCustomFunctionHandler(string customFunctionId, string basedir, string projectId);
        IFilterCustomFunctionHandler GetFilterCustomFunctionHandler(string customFunctionId, string basedir, string projectId, string inputFile);
        IFilterCustomFunctionHandlerHelper GetFilterCustomFunctionHandlerHelper(string customFunctionId);
        string GetCustomFunctionIdTranslation(string customFunctionId);
    }
}
