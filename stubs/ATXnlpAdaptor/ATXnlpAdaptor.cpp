// ATXnlpAdaptor.cpp
//
// Stand-in for the FICO Xpress-SLP adaptor "ATXnlpAdaptor" (ATXnlpAdaptor.dll) that the furnace bank
// optimiser reaches through BelneLia.Ethylene.Maths.Xlp.XlpConnector. It exports, with the same names and
// arguments, every entry of XlpConnector.UnsafeNativeMethods that XlpConnector calls, holds the model those
// calls build (variables with bounds and values, rows =, <=, >=, the objective, linear terms, nonlinear
// terms XPROD / EXPX / LNX, collections) and solves it with IPOPT (Debian's coinor-libipopt-dev, exact
// first and second derivatives). It is not Xpress-SLP: it has no licence, no SLP iterations, no ranking.
//
// Model, in the solver's (scaled) variables:
//   row activity = sum of terms; a term is  coefficient * f(x1 * x2 * ... * xn)
//   with f(p) = p for linear and XPROD terms, exp(p) for EXPX and ln(p) for LNX.
//   Rows: "=" activity = rhs, "<=" activity <= rhs, ">=" activity >= rhs, the objective row is optimised.
//
// Solver settings (SolverSetting; names are case-blind, unknown names are kept and accepted):
//   SENSE      maximise | minimise (default minimise; maximize / minimize / max / min also read)
//   MAXITER    iteration limit (IPOPT max_iter, default 3000)
//   TOLERANCE  convergence tolerance (IPOPT tol, default 1e-8)
//   PRINTLEVEL IPOPT print level to standard output (default 0: silent)
//
// Return codes (as XlpConnector.ErrorMessage reads them): 0 solved, 1 failed, 3 unbounded,
// 4 / 6 infeasible (linear / nonlinear model), 5 / 7 iteration limit (linear / nonlinear model),
// -2 no solver or model. A solver value beyond 1e15 (IPOPT's diverging iterates) counts as unbounded.
// Variable status (ChangeVariableStatus): 3 fixes the variable at its value; 1 and 2 keep its bounds.
//
// Files: RenderAlgebraic writes the rows as readable text, SaveMpsFile writes free MPS (the linear part;
// nonlinear terms as comment lines starting with '*'), SaveToFile / LoadFromFile write and read the
// adaptor's own tab-separated model text (also read by the OOMF stand-in in stubs/oomf).
//
// Build: g++ -O2 -shared -fPIC -o libATXnlpAdaptor.so ATXnlpAdaptor.cpp $(pkg-config --cflags ipopt) -lipopt
// (pkg-config --libs ipopt also names -llapack -lblas, which link only with liblapack-dev and libblas-dev.)
// Defining ATX_MODEL_ONLY leaves out the exports and IPOPT (the OOMF stand-in includes this file so).

#include <cmath>
#include <fstream>
#include <locale>
#include <map>
#include <memory>
#include <set>
#include <sstream>
#include <string>
#include <utility>
#include <vector>

namespace atx
{
    enum TermType
    {
        TermLinear = 0,
        TermProduct = 1,
        TermExp = 2,
        TermLog = 3
    };

    const double Infinity = 1.0e20;
    const double InfinityTest = 1.0e19;
    const double DivergingTest = 1.0e15;    // a solver value beyond this is taken as unbounded

    struct Equation;

    struct Variable
    {
        std::string name;
        double value;
        double lower;
        double upper;
        int status;     // 0 automatic, 1 independent, 2 free, 3 fixed at its value
        int index;      // position in the solver's vector while solving
    };

    struct Term
    {
        Equation* equation;
        TermType type;
        double coefficient;
        std::vector<Variable*> variables;
    };

    struct Equation
    {
        std::string name;
        char sense;     // 'E' =, 'L' <=, 'G' >=, 'N' free row or objective
        double rhs;
        double value;   // activity: the sum of the terms at the last solution (or as set)
        std::vector<Term*> terms;
    };

    struct Collection
    {
        std::string name;
        int direction;  // 0 inputs, 1 outputs
        std::vector<Variable*> variables;
    };

    struct Solver;

    struct Model
    {
        std::string title;
        std::vector<std::unique_ptr<Variable> > variables;
        std::vector<std::unique_ptr<Equation> > equations;
        std::vector<std::unique_ptr<Term> > terms;
        std::vector<Collection> collections;
        std::map<std::string, Variable*> variableByName;
        std::map<std::string, Equation*> equationByName;
        Equation* objective;
        bool complete;
        Solver* solver;

        Model() : objective(nullptr), complete(false), solver(nullptr) { }
    };

    struct Solver
    {
        Model* model;
        std::map<std::string, std::string> settings;
        bool maximise;
        int maxIterations;
        double tolerance;
        int printLevel;
        bool initialised;
        int lastStatus;
        std::string systemDir;
        std::string workDir;

        Solver() : model(nullptr), maximise(false), maxIterations(3000), tolerance(1.0e-8), printLevel(0),
                   initialised(false), lastStatus(-1) { }
    };

    std::string g_debugFile;
    Solver* g_lastSolver = nullptr;

    void Debug(const std::string& line)
    {
        if (g_debugFile.empty())
        {
            return;
        }

        std::ofstream out(g_debugFile.c_str(), std::ios::app);
        out << line << "\n";
    }

    std::string Text(const char* text)
    {
        return text == nullptr ? std::string() : std::string(text);
    }

    std::string Upper(const std::string& text)
    {
        std::string result(text);
        for (size_t i = 0; i < result.size(); i++)
        {
            if (result[i] >= 'a' && result[i] <= 'z')
            {
                result[i] = (char)(result[i] - 'a' + 'A');
            }
        }
        return result;
    }

    std::string Trim(const std::string& text)
    {
        size_t start = text.find_first_not_of(" \t\r\n");
        if (start == std::string::npos)
        {
            return std::string();
        }
        size_t end = text.find_last_not_of(" \t\r\n");
        return text.substr(start, end - start + 1);
    }

    // numbers are written and read in the classic ("C") locale whatever the host set
    std::string Format(double value)
    {
        if (std::isnan(value))
        {
            return "nan";
        }
        if (std::isinf(value))
        {
            return value > 0.0 ? "inf" : "-inf";
        }

        std::ostringstream out;
        out.imbue(std::locale::classic());
        out.precision(17);
        out << value;
        return out.str();
    }

    std::string Short(double value)
    {
        std::ostringstream out;
        out.imbue(std::locale::classic());
        out.precision(6);
        out << value;
        return out.str();
    }

    double ParseNumber(const std::string& text)
    {
        std::string t = Upper(Trim(text));
        if (t == "NAN")
        {
            return NAN;
        }
        if (t == "INF" || t == "+INF")
        {
            return INFINITY;
        }
        if (t == "-INF")
        {
            return -INFINITY;
        }

        std::istringstream in(t);
        in.imbue(std::locale::classic());
        double value = NAN;
        in >> value;
        return value;
    }

    const char* TypeName(TermType type)
    {
        switch (type)
        {
            case TermExp:
                return "EXPX";
            case TermLog:
                return "LNX";
            case TermProduct:
                return "XPROD";
            default:
                return "LINEAR";
        }
    }

    bool ParseType(const std::string& text, TermType& type)
    {
        std::string t = Upper(Trim(text));
        if (t == "XPROD")
        {
            type = TermProduct;
        }
        else if (t == "EXPX")
        {
            type = TermExp;
        }
        else if (t == "LNX")
        {
            type = TermLog;
        }
        else if (t == "LINEAR")
        {
            type = TermLinear;
        }
        else
        {
            return false;
        }
        return true;
    }

    // ---- model building -------------------------------------------------------------------------------

    Variable* FindVariable(Model* model, const std::string& name)
    {
        std::map<std::string, Variable*>::iterator found = model->variableByName.find(name);
        return found == model->variableByName.end() ? nullptr : found->second;
    }

    Variable* AddVariable(Model* model, const std::string& name, double value, double lower, double upper)
    {
        Variable* variable = FindVariable(model, name);
        if (variable == nullptr)
        {
            model->variables.push_back(std::unique_ptr<Variable>(new Variable()));
            variable = model->variables.back().get();
            variable->name = name;
            variable->status = 0;
            variable->index = -1;
            model->variableByName[name] = variable;
        }
        variable->value = value;
        variable->lower = lower;
        variable->upper = upper;
        return variable;
    }

    Equation* AddEquation(Model* model, const std::string& name, char sense, double rhs)
    {
        Equation* equation;
        std::map<std::string, Equation*>::iterator found = model->equationByName.find(name);
        if (found == model->equationByName.end())
        {
            model->equations.push_back(std::unique_ptr<Equation>(new Equation()));
            equation = model->equations.back().get();
            equation->name = name;
            equation->value = 0.0;
            model->equationByName[name] = equation;
        }
        else
        {
            equation = found->second;
        }
        equation->sense = sense;
        equation->rhs = rhs;
        return equation;
    }

    // terms name their row; a row not added yet is created as a free row
    Term* AddTerm(Model* model, const std::string& equationName, TermType type, const std::vector<std::string>& names, double coefficient)
    {
        std::vector<Variable*> variables;
        for (size_t i = 0; i < names.size(); i++)
        {
            Variable* variable = FindVariable(model, names[i]);
            if (variable == nullptr)
            {
                Debug("term in row " + equationName + " names unknown variable " + names[i] + ": not added");
                return nullptr;
            }
            variables.push_back(variable);
        }

        if (variables.empty())
        {
            Debug("term in row " + equationName + " names no variable: not added");
            return nullptr;
        }

        Equation* equation;
        std::map<std::string, Equation*>::iterator found = model->equationByName.find(equationName);
        if (found == model->equationByName.end())
        {
            equation = AddEquation(model, equationName, 'N', 0.0);
        }
        else
        {
            equation = found->second;
        }

        model->terms.push_back(std::unique_ptr<Term>(new Term()));
        Term* term = model->terms.back().get();
        term->equation = equation;
        term->type = type;
        term->coefficient = coefficient;
        term->variables = variables;
        equation->terms.push_back(term);
        return term;
    }

    Collection* FindCollection(Model* model, const std::string& name)
    {
        for (size_t i = 0; i < model->collections.size(); i++)
        {
            if (model->collections[i].name == name)
            {
                return &model->collections[i];
            }
        }
        return nullptr;
    }

    void AddCollection(Model* model, const std::string& name, int direction)
    {
        Collection* collection = FindCollection(model, name);
        if (collection == nullptr)
        {
            Collection added;
            added.name = name;
            added.direction = direction;
            model->collections.push_back(added);
        }
        else
        {
            collection->direction = direction;
        }
    }

    void AddToCollection(Model* model, const std::string& name, const std::string& variableName)
    {
        Collection* collection = FindCollection(model, name);
        Variable* variable = FindVariable(model, variableName);
        if (collection == nullptr || variable == nullptr)
        {
            Debug("collection " + name + " or variable " + variableName + " unknown: not added");
            return;
        }
        collection->variables.push_back(variable);
    }

    std::vector<std::string> SplitNames(const std::string& text)
    {
        std::vector<std::string> names;
        std::string current;
        for (size_t i = 0; i <= text.size(); i++)
        {
            if (i == text.size() || text[i] == ',' || text[i] == ';')
            {
                std::string name = Trim(current);
                if (!name.empty())
                {
                    names.push_back(name);
                }
                current.clear();
            }
            else
            {
                current += text[i];
            }
        }
        return names;
    }

    bool IsNonlinear(const Model* model)
    {
        for (size_t i = 0; i < model->terms.size(); i++)
        {
            const Term* term = model->terms[i].get();
            if (term->type == TermExp || term->type == TermLog || term->variables.size() > 1)
            {
                return true;
            }
        }
        return false;
    }

    // ---- evaluation --------------------------------------------------------------------------------------

    // product of the term's factors leaving out positions skip1 and skip2 (-1: none)
    double Product(const Term* term, const double* x, int skip1, int skip2)
    {
        double product = 1.0;
        for (int k = 0; k < (int)term->variables.size(); k++)
        {
            if (k != skip1 && k != skip2)
            {
                product *= x[term->variables[k]->index];
            }
        }
        return product;
    }

    // f, f' and f'' of the term's outer function at p; false where it is not defined
    bool Outer(TermType type, double p, double& f, double& d1, double& d2)
    {
        switch (type)
        {
            case TermExp:
                f = std::exp(p);
                d1 = f;
                d2 = f;
                break;
            case TermLog:
                if (!(p > 0.0))
                {
                    return false;
                }
                f = std::log(p);
                d1 = 1.0 / p;
                d2 = -1.0 / (p * p);
                break;
            default:
                f = p;
                d1 = 1.0;
                d2 = 0.0;
                break;
        }
        return std::isfinite(f);
    }

    bool TermValue(const Term* term, const double* x, double& value)
    {
        double f, d1, d2;
        if (!Outer(term->type, Product(term, x, -1, -1), f, d1, d2))
        {
            return false;
        }
        value = term->coefficient * f;
        return true;
    }

    bool RowValue(const Equation* equation, const double* x, double& value)
    {
        value = 0.0;
        for (size_t t = 0; t < equation->terms.size(); t++)
        {
            double termValue;
            if (!TermValue(equation->terms[t], x, termValue))
            {
                return false;
            }
            value += termValue;
        }
        return true;
    }

    // activity of every row at the variables' present values
    void UpdateRowValues(Model* model)
    {
        std::vector<double> x(model->variables.size());
        for (size_t i = 0; i < model->variables.size(); i++)
        {
            model->variables[i]->index = (int)i;
            x[i] = model->variables[i]->value;
        }
        for (size_t e = 0; e < model->equations.size(); e++)
        {
            double value;
            Equation* equation = model->equations[e].get();
            equation->value = RowValue(equation, x.data(), value) ? value : NAN;
        }
    }

    // ---- files -----------------------------------------------------------------------------------------

    std::string TermText(const Term* term, bool first)
    {
        std::string text;
        double coefficient = term->coefficient;
        if (!first)
        {
            text += coefficient < 0.0 ? " - " : " + ";
            coefficient = std::fabs(coefficient);
        }
        else if (coefficient == -1.0)
        {
            text += "-";
            coefficient = 1.0;
        }
        if (coefficient != 1.0)
        {
            text += Short(coefficient) + "*";
        }

        std::string product;
        for (size_t k = 0; k < term->variables.size(); k++)
        {
            if (k > 0)
            {
                product += "*";
            }
            product += term->variables[k]->name;
        }

        if (term->type == TermExp)
        {
            text += "EXP(" + product + ")";
        }
        else if (term->type == TermLog)
        {
            text += "LN(" + product + ")";
        }
        else
        {
            text += product;
        }
        return text;
    }

    bool Maximising(const Model* model)
    {
        return model->solver != nullptr && model->solver->maximise;
    }

    void RenderAlgebraic(Model* model, const std::string& fileName)
    {
        std::ofstream out(fileName.c_str());
        out << "Model: " << model->title << "\n";
        out << "Variables: " << model->variables.size() << ", rows: " << model->equations.size()
            << ", terms: " << model->terms.size() << "\n";
        if (model->objective != nullptr)
        {
            out << (Maximising(model) ? "Maximise " : "Minimise ") << model->objective->name << "\n";
        }

        out << "\nRows (activity in brackets)\n";
        for (size_t e = 0; e < model->equations.size(); e++)
        {
            const Equation* equation = model->equations[e].get();
            out << equation->name << ": ";
            for (size_t t = 0; t < equation->terms.size(); t++)
            {
                out << TermText(equation->terms[t], t == 0);
            }
            if (equation->terms.empty())
            {
                out << "0";
            }
            switch (equation->sense)
            {
                case 'E':
                    out << " = " << Short(equation->rhs);
                    break;
                case 'L':
                    out << " <= " << Short(equation->rhs);
                    break;
                case 'G':
                    out << " >= " << Short(equation->rhs);
                    break;
                default:
                    out << (equation == model->objective ? "  (objective)" : "  (free row)");
                    break;
            }
            out << "   [" << Short(equation->value) << "]\n";
        }

        out << "\nVariables: lower <= name <= upper   [value]\n";
        for (size_t i = 0; i < model->variables.size(); i++)
        {
            const Variable* variable = model->variables[i].get();
            out << (variable->lower <= -InfinityTest ? std::string("-inf") : Short(variable->lower)) << " <= "
                << variable->name << " <= "
                << (variable->upper >= InfinityTest ? std::string("inf") : Short(variable->upper))
                << "   [" << Short(variable->value) << "]" << (variable->status == 3 ? " fixed" : "") << "\n";
        }

        if (!model->collections.empty())
        {
            out << "\nCollections\n";
            for (size_t c = 0; c < model->collections.size(); c++)
            {
                const Collection& collection = model->collections[c];
                out << collection.name << (collection.direction == 0 ? " (inputs):" : " (outputs):");
                for (size_t i = 0; i < collection.variables.size(); i++)
                {
                    out << (i == 0 ? " " : ", ") << collection.variables[i]->name;
                }
                out << "\n";
            }
        }
    }

    void SaveMps(Model* model, const std::string& fileName)
    {
        std::ofstream out(fileName.c_str());
        out << "NAME          " << (model->title.empty() ? std::string("ATXNLP") : model->title) << "\n";
        if (Maximising(model))
        {
            out << "OBJSENSE\n    MAX\n";
        }

        out << "ROWS\n";
        if (model->objective != nullptr)
        {
            out << " N  " << model->objective->name << "\n";
        }
        for (size_t e = 0; e < model->equations.size(); e++)
        {
            const Equation* equation = model->equations[e].get();
            if (equation != model->objective)
            {
                out << " " << (equation->sense == 'N' ? 'N' : equation->sense) << "  " << equation->name << "\n";
            }
        }

        // linear coefficients by column, in the order of the variables
        std::map<const Variable*, std::vector<std::pair<const Equation*, double> > > columns;
        for (size_t t = 0; t < model->terms.size(); t++)
        {
            const Term* term = model->terms[t].get();
            if (term->type != TermExp && term->type != TermLog && term->variables.size() == 1)
            {
                columns[term->variables[0]].push_back(std::make_pair(term->equation, term->coefficient));
            }
        }

        out << "COLUMNS\n";
        for (size_t i = 0; i < model->variables.size(); i++)
        {
            const Variable* variable = model->variables[i].get();
            std::vector<std::pair<const Equation*, double> >& entries = columns[variable];
            if (entries.empty() && model->objective != nullptr)
            {
                out << "    " << variable->name << "  " << model->objective->name << "  0\n";
            }
            for (size_t k = 0; k < entries.size(); k++)
            {
                out << "    " << variable->name << "  " << entries[k].first->name << "  " << Format(entries[k].second) << "\n";
            }
        }

        bool nonlinear = false;
        for (size_t t = 0; t < model->terms.size(); t++)
        {
            const Term* term = model->terms[t].get();
            if (term->type == TermExp || term->type == TermLog || term->variables.size() > 1)
            {
                if (!nonlinear)
                {
                    out << "* Nonlinear terms (row, type, coefficient, variables), not read by MPS readers\n";
                    nonlinear = true;
                }
                out << "*   " << term->equation->name << "  " << TypeName(term->type) << "  " << Format(term->coefficient);
                for (size_t k = 0; k < term->variables.size(); k++)
                {
                    out << "  " << term->variables[k]->name;
                }
                out << "\n";
            }
        }

        out << "RHS\n";
        for (size_t e = 0; e < model->equations.size(); e++)
        {
            const Equation* equation = model->equations[e].get();
            if (equation->sense != 'N' && equation->rhs != 0.0)
            {
                out << "    RHS  " << equation->name << "  " << Format(equation->rhs) << "\n";
            }
        }

        out << "BOUNDS\n";
        for (size_t i = 0; i < model->variables.size(); i++)
        {
            const Variable* variable = model->variables[i].get();
            double lower = variable->status == 3 ? variable->value : variable->lower;
            double upper = variable->status == 3 ? variable->value : variable->upper;
            if (lower == upper)
            {
                out << " FX BND  " << variable->name << "  " << Format(lower) << "\n";
                continue;
            }
            if (lower <= -InfinityTest && upper >= InfinityTest)
            {
                out << " FR BND  " << variable->name << "\n";
                continue;
            }
            if (lower <= -InfinityTest)
            {
                out << " MI BND  " << variable->name << "\n";
            }
            else if (lower != 0.0)
            {
                out << " LO BND  " << variable->name << "  " << Format(lower) << "\n";
            }
            if (upper < InfinityTest)
            {
                out << " UP BND  " << variable->name << "  " << Format(upper) << "\n";
            }
        }
        out << "ENDATA\n";
    }

    // tab-separated records: TITLE, VARIABLE, EQUATION, OBJECTIVE, TERM, COLLECTION, MEMBER
    void Save(Model* model, const std::string& fileName)
    {
        std::ofstream out(fileName.c_str());
        out << "# ATXnlpAdaptor model (stand-in for the Xpress-SLP adaptor)\n";
        out << "TITLE\t" << model->title << "\n";
        for (size_t i = 0; i < model->variables.size(); i++)
        {
            const Variable* variable = model->variables[i].get();
            out << "VARIABLE\t" << variable->name << "\t" << Format(variable->value) << "\t" << Format(variable->lower)
                << "\t" << Format(variable->upper) << "\t" << variable->status << "\n";
        }
        for (size_t e = 0; e < model->equations.size(); e++)
        {
            const Equation* equation = model->equations[e].get();
            out << "EQUATION\t" << equation->name << "\t" << equation->sense << "\t" << Format(equation->rhs)
                << "\t" << Format(equation->value) << "\n";
        }
        if (model->objective != nullptr)
        {
            out << "OBJECTIVE\t" << model->objective->name << "\n";
        }
        for (size_t t = 0; t < model->terms.size(); t++)
        {
            const Term* term = model->terms[t].get();
            out << "TERM\t" << term->equation->name << "\t" << TypeName(term->type) << "\t" << Format(term->coefficient);
            for (size_t k = 0; k < term->variables.size(); k++)
            {
                out << "\t" << term->variables[k]->name;
            }
            out << "\n";
        }
        for (size_t c = 0; c < model->collections.size(); c++)
        {
            const Collection& collection = model->collections[c];
            out << "COLLECTION\t" << collection.name << "\t" << collection.direction << "\n";
            for (size_t i = 0; i < collection.variables.size(); i++)
            {
                out << "MEMBER\t" << collection.name << "\t" << collection.variables[i]->name << "\n";
            }
        }
        out << "END\n";
    }

    std::vector<std::string> SplitTabs(const std::string& line)
    {
        std::vector<std::string> fields;
        std::string current;
        for (size_t i = 0; i <= line.size(); i++)
        {
            if (i == line.size() || line[i] == '\t')
            {
                fields.push_back(current);
                current.clear();
            }
            else if (line[i] != '\r')
            {
                current += line[i];
            }
        }
        return fields;
    }

    void Clear(Model* model)
    {
        model->title.clear();
        model->variables.clear();
        model->equations.clear();
        model->terms.clear();
        model->collections.clear();
        model->variableByName.clear();
        model->equationByName.clear();
        model->objective = nullptr;
        model->complete = false;
    }

    // replaces the model by the file's; false when the file cannot be read
    bool Load(Model* model, const std::string& fileName)
    {
        std::ifstream in(fileName.c_str());
        if (!in)
        {
            Debug("cannot read model file " + fileName);
            return false;
        }

        Clear(model);
        std::string line;
        while (std::getline(in, line))
        {
            std::vector<std::string> f = SplitTabs(line);
            const std::string& record = f[0];
            if (record == "TITLE" && f.size() >= 2)
            {
                model->title = f[1];
            }
            else if (record == "VARIABLE" && f.size() >= 6)
            {
                Variable* variable = AddVariable(model, f[1], ParseNumber(f[2]), ParseNumber(f[3]), ParseNumber(f[4]));
                variable->status = (int)ParseNumber(f[5]);
            }
            else if (record == "EQUATION" && f.size() >= 5)
            {
                Equation* equation = AddEquation(model, f[1], f[2].empty() ? 'N' : f[2][0], ParseNumber(f[3]));
                equation->value = ParseNumber(f[4]);
            }
            else if (record == "OBJECTIVE" && f.size() >= 2)
            {
                model->objective = AddEquation(model, f[1], 'N', 0.0);
            }
            else if (record == "TERM" && f.size() >= 5)
            {
                TermType type;
                if (ParseType(f[2], type))
                {
                    std::vector<std::string> names(f.begin() + 4, f.end());
                    AddTerm(model, f[1], type, names, ParseNumber(f[3]));
                }
            }
            else if (record == "COLLECTION" && f.size() >= 3)
            {
                AddCollection(model, f[1], (int)ParseNumber(f[2]));
            }
            else if (record == "MEMBER" && f.size() >= 3)
            {
                AddToCollection(model, f[1], f[2]);
            }
        }
        model->complete = true;
        return true;
    }
}

#ifndef ATX_MODEL_ONLY

#include "IpIpoptApplication.hpp"
#include "IpIpoptData.hpp"
#include "IpTNLP.hpp"

namespace atx
{
    using Ipopt::Index;
    using Ipopt::Number;

    // the model as IPOPT's TNLP: variables in the order added, constraints = rows other than free rows
    class ModelNlp : public Ipopt::TNLP
    {
    public:
        explicit ModelNlp(Model* model) : _model(model), _status(Ipopt::INTERNAL_ERROR), _iterations(0), _objective(NAN)
        {
            for (size_t i = 0; i < model->variables.size(); i++)
            {
                model->variables[i]->index = (int)i;
            }

            for (size_t e = 0; e < model->equations.size(); e++)
            {
                Equation* equation = model->equations[e].get();
                if (equation->sense != 'N')
                {
                    _rows.push_back(equation);
                }
            }

            // Jacobian: the distinct variables of each constraint row
            _jacobian.resize(_rows.size());
            for (size_t r = 0; r < _rows.size(); r++)
            {
                for (size_t t = 0; t < _rows[r]->terms.size(); t++)
                {
                    const Term* term = _rows[r]->terms[t];
                    for (size_t k = 0; k < term->variables.size(); k++)
                    {
                        int column = term->variables[k]->index;
                        if (_jacobian[r].find(column) == _jacobian[r].end())
                        {
                            int position = (int)_jacobianRows.size();
                            _jacobian[r][column] = position;
                            _jacobianRows.push_back((int)r);
                            _jacobianColumns.push_back(column);
                        }
                    }
                }
            }

            // Hessian (lower triangle): pairs of variables in nonlinear terms of the objective and the rows
            std::vector<const Equation*> hessianRows(_rows.begin(), _rows.end());
            if (model->objective != nullptr)
            {
                hessianRows.push_back(model->objective);
            }
            for (size_t r = 0; r < hessianRows.size(); r++)
            {
                for (size_t t = 0; t < hessianRows[r]->terms.size(); t++)
                {
                    const Term* term = hessianRows[r]->terms[t];
                    if (term->type == TermLinear || (term->type == TermProduct && term->variables.size() < 2))
                    {
                        continue;
                    }
                    for (size_t k = 0; k < term->variables.size(); k++)
                    {
                        for (size_t l = 0; l < term->variables.size(); l++)
                        {
                            int a = term->variables[k]->index;
                            int b = term->variables[l]->index;
                            if (a >= b && _hessian.find(std::make_pair(a, b)) == _hessian.end())
                            {
                                int position = (int)_hessian.size();
                                _hessian[std::make_pair(a, b)] = position;
                            }
                        }
                    }
                }
            }
        }

        bool get_nlp_info(Index& n, Index& m, Index& nnz_jac_g, Index& nnz_h_lag, IndexStyleEnum& index_style)
        {
            n = (Index)_model->variables.size();
            m = (Index)_rows.size();
            nnz_jac_g = (Index)_jacobianRows.size();
            nnz_h_lag = (Index)_hessian.size();
            index_style = C_STYLE;
            return true;
        }

        bool get_bounds_info(Index n, Number* x_l, Number* x_u, Index m, Number* g_l, Number* g_u)
        {
            for (Index i = 0; i < n; i++)
            {
                const Variable* variable = _model->variables[i].get();
                if (variable->status == 3)
                {
                    x_l[i] = variable->value;
                    x_u[i] = variable->value;
                }
                else
                {
                    x_l[i] = variable->lower <= -InfinityTest ? -Infinity : variable->lower;
                    x_u[i] = variable->upper >= InfinityTest ? Infinity : variable->upper;
                }
            }
            for (Index r = 0; r < m; r++)
            {
                const Equation* equation = _rows[r];
                g_l[r] = equation->sense == 'L' ? -Infinity : equation->rhs;
                g_u[r] = equation->sense == 'G' ? Infinity : equation->rhs;
            }
            return true;
        }

        bool get_starting_point(Index n, bool init_x, Number* x, bool init_z, Number*, Number*, Index, bool init_lambda, Number*)
        {
            if (!init_x || init_z || init_lambda)
            {
                return !init_z && !init_lambda;
            }
            for (Index i = 0; i < n; i++)
            {
                const Variable* variable = _model->variables[i].get();
                double value = std::isfinite(variable->value) ? variable->value : 0.0;
                if (variable->lower > -InfinityTest && value < variable->lower)
                {
                    value = variable->lower;
                }
                if (variable->upper < InfinityTest && value > variable->upper)
                {
                    value = variable->upper;
                }
                x[i] = value;
            }
            return true;
        }

        bool eval_f(Index, const Number* x, bool, Number& obj_value)
        {
            obj_value = 0.0;
            return _model->objective == nullptr || RowValue(_model->objective, x, obj_value);
        }

        bool eval_grad_f(Index n, const Number* x, bool, Number* grad_f)
        {
            for (Index i = 0; i < n; i++)
            {
                grad_f[i] = 0.0;
            }
            if (_model->objective == nullptr)
            {
                return true;
            }
            for (size_t t = 0; t < _model->objective->terms.size(); t++)
            {
                if (!Gradient(_model->objective->terms[t], x, grad_f, nullptr))
                {
                    return false;
                }
            }
            return true;
        }

        bool eval_g(Index, const Number* x, bool, Index m, Number* g)
        {
            for (Index r = 0; r < m; r++)
            {
                if (!RowValue(_rows[r], x, g[r]))
                {
                    return false;
                }
            }
            return true;
        }

        bool eval_jac_g(Index, const Number* x, bool, Index, Index nele_jac, Index* iRow, Index* jCol, Number* values)
        {
            if (values == nullptr)
            {
                for (Index k = 0; k < nele_jac; k++)
                {
                    iRow[k] = _jacobianRows[k];
                    jCol[k] = _jacobianColumns[k];
                }
                return true;
            }

            for (Index k = 0; k < nele_jac; k++)
            {
                values[k] = 0.0;
            }
            for (size_t r = 0; r < _rows.size(); r++)
            {
                for (size_t t = 0; t < _rows[r]->terms.size(); t++)
                {
                    if (!Gradient(_rows[r]->terms[t], x, values, &_jacobian[r]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        bool eval_h(Index, const Number* x, bool, Number obj_factor, Index, const Number* lambda, bool,
                    Index nele_hess, Index* iRow, Index* jCol, Number* values)
        {
            if (values == nullptr)
            {
                for (std::map<std::pair<int, int>, int>::const_iterator it = _hessian.begin(); it != _hessian.end(); ++it)
                {
                    iRow[it->second] = it->first.first;
                    jCol[it->second] = it->first.second;
                }
                return true;
            }

            for (Index k = 0; k < nele_hess; k++)
            {
                values[k] = 0.0;
            }
            if (_model->objective != nullptr && !AddRowHessian(_model->objective, x, obj_factor, values))
            {
                return false;
            }
            for (size_t r = 0; r < _rows.size(); r++)
            {
                if (!AddRowHessian(_rows[r], x, lambda[r], values))
                {
                    return false;
                }
            }
            return true;
        }

        void finalize_solution(Ipopt::SolverReturn status, Index n, const Number* x, const Number*, const Number*,
                               Index, const Number*, const Number*, Number obj_value,
                               const Ipopt::IpoptData* ip_data, Ipopt::IpoptCalculatedQuantities*)
        {
            _status = status;
            _objective = obj_value;
            _iterations = ip_data != nullptr ? (int)ip_data->iter_count() : 0;
            for (Index i = 0; i < n; i++)
            {
                if (std::isfinite(x[i]))
                {
                    _model->variables[i]->value = x[i];
                }
            }
            UpdateRowValues(_model);
        }

        int Iterations() const { return _iterations; }

        double Objective() const { return _objective; }

    private:
        // adds the term's first derivatives into target, either by variable index (columns == null)
        // or at the Jacobian positions of the row
        bool Gradient(const Term* term, const Number* x, Number* target, const std::map<int, int>* columns)
        {
            double f, d1, d2;
            if (!Outer(term->type, Product(term, x, -1, -1), f, d1, d2))
            {
                return false;
            }
            for (int k = 0; k < (int)term->variables.size(); k++)
            {
                int column = term->variables[k]->index;
                double derivative = term->coefficient * d1 * Product(term, x, k, -1);
                if (columns == nullptr)
                {
                    target[column] += derivative;
                }
                else
                {
                    target[columns->find(column)->second] += derivative;
                }
            }
            return true;
        }

        // d2/dxa dxb of c*f(p): c*f''(p)*dp/dxa*dp/dxb + c*f'(p)*d2p/dxa dxb, summed over factor positions
        bool AddRowHessian(const Equation* equation, const Number* x, double factor, Number* values)
        {
            if (factor == 0.0)
            {
                return true;
            }
            for (size_t t = 0; t < equation->terms.size(); t++)
            {
                const Term* term = equation->terms[t];
                if (term->type == TermLinear || (term->type == TermProduct && term->variables.size() < 2))
                {
                    continue;
                }

                double f, d1, d2;
                if (!Outer(term->type, Product(term, x, -1, -1), f, d1, d2))
                {
                    return false;
                }
                int count = (int)term->variables.size();
                for (int k = 0; k < count; k++)
                {
                    for (int l = 0; l < count; l++)
                    {
                        int a = term->variables[k]->index;
                        int b = term->variables[l]->index;
                        if (a < b)
                        {
                            continue;
                        }
                        double second = d2 * Product(term, x, k, -1) * Product(term, x, l, -1);
                        if (k != l)
                        {
                            second += d1 * Product(term, x, k, l);
                        }
                        values[_hessian.find(std::make_pair(a, b))->second] += factor * term->coefficient * second;
                    }
                }
            }
            return true;
        }

        Model* _model;
        std::vector<Equation*> _rows;
        std::vector<std::map<int, int> > _jacobian;
        std::vector<int> _jacobianRows;
        std::vector<int> _jacobianColumns;
        std::map<std::pair<int, int>, int> _hessian;
        Ipopt::SolverReturn _status;
        int _iterations;
        double _objective;
    };

    int Solve(Solver* solver)
    {
        Model* model = solver->model;
        if (model == nullptr || !model->complete)
        {
            return -2;
        }
        if (model->variables.empty())
        {
            Debug("solve: the model has no variables");
            return 1;
        }

        bool nonlinear = IsNonlinear(model);
        Ipopt::SmartPtr<ModelNlp> nlp = new ModelNlp(model);
        Ipopt::SmartPtr<Ipopt::IpoptApplication> application = IpoptApplicationFactory();
        application->Options()->SetStringValue("sb", "yes");
        application->Options()->SetIntegerValue("print_level", solver->printLevel);
        application->Options()->SetIntegerValue("max_iter", solver->maxIterations);
        application->Options()->SetNumericValue("tol", solver->tolerance);
        application->Options()->SetNumericValue("nlp_lower_bound_inf", -InfinityTest);
        application->Options()->SetNumericValue("nlp_upper_bound_inf", InfinityTest);
        application->Options()->SetNumericValue("diverging_iterates_tol", DivergingTest);
        application->Options()->SetNumericValue("obj_scaling_factor", solver->maximise ? -1.0 : 1.0);
        if (application->Initialize() != Ipopt::Solve_Succeeded)
        {
            return 1;
        }

        Ipopt::ApplicationReturnStatus status = application->OptimizeTNLP(Ipopt::SmartPtr<Ipopt::TNLP>(GetRawPtr(nlp)));

        int code;
        switch (status)
        {
            case Ipopt::Solve_Succeeded:
            case Ipopt::Solved_To_Acceptable_Level:
            case Ipopt::Feasible_Point_Found:
                code = 0;
                break;
            case Ipopt::Infeasible_Problem_Detected:
            case Ipopt::Restoration_Failed:
                code = nonlinear ? 6 : 4;
                break;
            case Ipopt::Maximum_Iterations_Exceeded:
            case Ipopt::Maximum_CpuTime_Exceeded:
                code = nonlinear ? 7 : 5;
                break;
            case Ipopt::Diverging_Iterates:
                code = 3;
                break;
            default:
                code = 1;
                break;
        }
        solver->lastStatus = code;

        std::ostringstream line;
        line.imbue(std::locale::classic());
        line << "solve " << model->title << ": " << model->variables.size() << " variables, " << model->equations.size()
             << " rows, " << (solver->maximise ? "maximise" : "minimise") << ", IPOPT status " << (int)status
             << ", iterations " << nlp->Iterations() << ", objective " << nlp->Objective() << ", code " << code;
        Debug(line.str());
        return code;
    }
}

using atx::Model;
using atx::Solver;

#define ATX_EXPORT extern "C" __attribute__((visibility("default")))

ATX_EXPORT void SetDebugFile(const char* debugFile)
{
    atx::g_debugFile = atx::Text(debugFile);
}

ATX_EXPORT void* InitModelManager()
{
    return new Model();
}

// the stand-in's builder is the model itself
ATX_EXPORT void* GetModelBuilder(void* modelManager)
{
    return modelManager;
}

ATX_EXPORT void ReleaseModelManager(void* modelManager)
{
    Model* model = static_cast<Model*>(modelManager);
    if (model == nullptr)
    {
        return;
    }
    if (model->solver != nullptr)
    {
        model->solver->model = nullptr;
    }
    delete model;
}

ATX_EXPORT void SetModelTitle(void* modelManager, const char* title)
{
    if (modelManager != nullptr)
    {
        static_cast<Model*>(modelManager)->title = atx::Text(title);
    }
}

ATX_EXPORT void* AddVariable(void* modelBuilder, const char* varName, double initialValue, double lowBound, double highBound)
{
    return atx::AddVariable(static_cast<Model*>(modelBuilder), atx::Text(varName), initialValue, lowBound, highBound);
}

ATX_EXPORT void ChangeVariable(void* variable, double initialValue, double lowBound, double highBound)
{
    atx::Variable* v = static_cast<atx::Variable*>(variable);
    if (v == nullptr)
    {
        return;
    }
    v->value = initialValue;
    v->lower = lowBound;
    v->upper = highBound;
}

ATX_EXPORT void ChangeVariableStatus(void* variable, int status)
{
    if (variable != nullptr)
    {
        static_cast<atx::Variable*>(variable)->status = status;
    }
}

ATX_EXPORT void ChangeVariableBounds(void* variable, double lowBound, double highBound)
{
    atx::Variable* v = static_cast<atx::Variable*>(variable);
    if (v == nullptr)
    {
        return;
    }
    v->lower = lowBound;
    v->upper = highBound;
}

ATX_EXPORT void* AddObjectiveEquation(void* modelBuilder, const char* eqName)
{
    Model* model = static_cast<Model*>(modelBuilder);
    model->objective = atx::AddEquation(model, atx::Text(eqName), 'N', 0.0);
    return model->objective;
}

ATX_EXPORT void* AddEquationRhs(void* modelBuilder, const char* eqName, double rhs)
{
    return atx::AddEquation(static_cast<Model*>(modelBuilder), atx::Text(eqName), 'E', rhs);
}

ATX_EXPORT void* AddEquationLERhs(void* modelBuilder, const char* eqName, double rhs)
{
    return atx::AddEquation(static_cast<Model*>(modelBuilder), atx::Text(eqName), 'L', rhs);
}

ATX_EXPORT void* AddEquationGERhs(void* modelBuilder, const char* eqName, double rhs)
{
    return atx::AddEquation(static_cast<Model*>(modelBuilder), atx::Text(eqName), 'G', rhs);
}

ATX_EXPORT void* AddLinearTerm(void* modelBuilder, const char* eqName, const char* varName, double coefficient)
{
    std::vector<std::string> names(1, atx::Text(varName));
    return atx::AddTerm(static_cast<Model*>(modelBuilder), atx::Text(eqName), atx::TermLinear, names, coefficient);
}

ATX_EXPORT void ChangeLinearTerm(void* linearTerm, double coefficient)
{
    if (linearTerm != nullptr)
    {
        static_cast<atx::Term*>(linearTerm)->coefficient = coefficient;
    }
}

static void* AddNonLinear(void* modelBuilder, const char* equationName, const char* type, const std::vector<std::string>& names, double coefficient)
{
    atx::TermType termType;
    if (!atx::ParseType(atx::Text(type), termType) || termType == atx::TermLinear)
    {
        atx::Debug("unknown nonlinear term type " + atx::Text(type) + " in row " + atx::Text(equationName));
        return nullptr;
    }
    return atx::AddTerm(static_cast<Model*>(modelBuilder), atx::Text(equationName), termType, names, coefficient);
}

ATX_EXPORT void* AddNonLinearTerm1(void* modelBuilder, const char* equationName, const char* type, const char* variableName, double coefficient)
{
    std::vector<std::string> names(1, atx::Text(variableName));
    return AddNonLinear(modelBuilder, equationName, type, names, coefficient);
}

ATX_EXPORT void* AddNonLinearTerm2(void* modelBuilder, const char* equationName, const char* type, const char* variableName1, const char* variableName2, double coefficient)
{
    std::vector<std::string> names;
    names.push_back(atx::Text(variableName1));
    names.push_back(atx::Text(variableName2));
    return AddNonLinear(modelBuilder, equationName, type, names, coefficient);
}

// variableNames: the names separated by commas (or semicolons)
ATX_EXPORT void* AddNonLinearTerms(void* modelBuilder, const char* equationName, const char* type, const char* variableNames, double coefficient)
{
    return AddNonLinear(modelBuilder, equationName, type, atx::SplitNames(atx::Text(variableNames)), coefficient);
}

ATX_EXPORT void ChangeNonLinearTerm(void* nonLinearTerm, double coefficient)
{
    if (nonLinearTerm != nullptr)
    {
        static_cast<atx::Term*>(nonLinearTerm)->coefficient = coefficient;
    }
}

ATX_EXPORT void ChangeEquationRhs(void* equation, double rhs)
{
    if (equation != nullptr)
    {
        static_cast<atx::Equation*>(equation)->rhs = rhs;
    }
}

ATX_EXPORT void AddCollection(void* modelManager, const char* collectionName, int direction)
{
    atx::AddCollection(static_cast<Model*>(modelManager), atx::Text(collectionName), direction);
}

ATX_EXPORT void AddVariableToCollection(void* modelManager, void*, const char* collectionName, const char* variableName)
{
    atx::AddToCollection(static_cast<Model*>(modelManager), atx::Text(collectionName), atx::Text(variableName));
}

// completes the model and creates the solver interface that GetSolverInterface hands out next
ATX_EXPORT void BuildComplete(void* modelManager)
{
    Model* model = static_cast<Model*>(modelManager);
    model->complete = true;
    atx::UpdateRowValues(model);
    delete atx::g_lastSolver;
    atx::g_lastSolver = new Solver();

    std::ostringstream line;
    line << "build complete " << model->title << ": " << model->variables.size() << " variables, "
         << model->equations.size() << " rows, " << model->terms.size() << " terms, "
         << model->collections.size() << " collections";
    atx::Debug(line.str());
}

ATX_EXPORT void RenderAlgebraic(void* modelManager, const char* fileName)
{
    atx::RenderAlgebraic(static_cast<Model*>(modelManager), atx::Text(fileName));
}

ATX_EXPORT void SaveToFile(void* modelManager, const char* fileName)
{
    atx::Save(static_cast<Model*>(modelManager), atx::Text(fileName));
}

ATX_EXPORT void LoadFromFile(void* modelManager, const char* fileName)
{
    atx::Load(static_cast<Model*>(modelManager), atx::Text(fileName));
}

ATX_EXPORT void SaveMpsFile(void* modelManager, const char* fileName)
{
    atx::SaveMps(static_cast<Model*>(modelManager), atx::Text(fileName));
}

ATX_EXPORT void* GetSolverInterface()
{
    Solver* solver = atx::g_lastSolver != nullptr ? atx::g_lastSolver : new Solver();
    atx::g_lastSolver = nullptr;
    return solver;
}

ATX_EXPORT int SolverXpressInit(void* solver)
{
    return solver == nullptr ? -2 : 0;
}

ATX_EXPORT int SolverInit(void* solver, const char* systemDir, const char* workDir)
{
    Solver* s = static_cast<Solver*>(solver);
    if (s == nullptr)
    {
        return -2;
    }
    s->systemDir = atx::Text(systemDir);
    s->workDir = atx::Text(workDir);
    s->initialised = true;
    return 0;
}

ATX_EXPORT int SolverSetting(void* solver, const char* setting, const char* value)
{
    Solver* s = static_cast<Solver*>(solver);
    if (s == nullptr)
    {
        return -2;
    }

    std::string name = atx::Upper(atx::Trim(atx::Text(setting)));
    std::string text = atx::Trim(atx::Text(value));
    s->settings[name] = text;

    double number = atx::ParseNumber(text);
    if (name == "SENSE")
    {
        std::string sense = atx::Upper(text);
        if (sense == "MAXIMISE" || sense == "MAXIMIZE" || sense == "MAX")
        {
            s->maximise = true;
        }
        else if (sense == "MINIMISE" || sense == "MINIMIZE" || sense == "MIN")
        {
            s->maximise = false;
        }
    }
    else if (name == "MAXITER" && std::isfinite(number))
    {
        s->maxIterations = (int)number;
    }
    else if (name == "TOLERANCE" && number > 0.0)
    {
        s->tolerance = number;
    }
    else if (name == "PRINTLEVEL" && std::isfinite(number))
    {
        s->printLevel = (int)number;
    }
    return 0;
}

ATX_EXPORT int SolverSet(void* modelManager, void* solver)
{
    Model* model = static_cast<Model*>(modelManager);
    Solver* s = static_cast<Solver*>(solver);
    if (model == nullptr || s == nullptr)
    {
        return -2;
    }
    if (model->solver != nullptr && model->solver != s)
    {
        model->solver->model = nullptr;
    }
    model->solver = s;
    s->model = model;
    return 0;
}

ATX_EXPORT int SolverCmdInit(void* solver)
{
    Solver* s = static_cast<Solver*>(solver);
    if (s == nullptr || s->model == nullptr || !s->model->complete)
    {
        return -2;
    }
    s->lastStatus = -1;
    return 0;
}

// forgets the last solution's status; the next solve starts from the variables' present values
ATX_EXPORT int SolverCmdReset(void* solver)
{
    Solver* s = static_cast<Solver*>(solver);
    if (s == nullptr || s->model == nullptr)
    {
        return -2;
    }
    s->lastStatus = -1;
    atx::UpdateRowValues(s->model);
    return 0;
}

ATX_EXPORT int SolverCmdXslpSolve(void* solver)
{
    Solver* s = static_cast<Solver*>(solver);
    if (s == nullptr)
    {
        return -2;
    }
    return atx::Solve(s);
}

ATX_EXPORT int SolverRelease(void* solver)
{
    Solver* s = static_cast<Solver*>(solver);
    if (s == nullptr)
    {
        return -2;
    }
    if (s->model != nullptr && s->model->solver == s)
    {
        s->model->solver = nullptr;
    }
    if (atx::g_lastSolver == s)
    {
        atx::g_lastSolver = nullptr;
    }
    delete s;
    return 0;
}

ATX_EXPORT double EquationValue(void* equation)
{
    return equation == nullptr ? NAN : static_cast<atx::Equation*>(equation)->value;
}

ATX_EXPORT void ChangeEquationValue(void* equation, double value)
{
    if (equation != nullptr)
    {
        static_cast<atx::Equation*>(equation)->value = value;
    }
}

ATX_EXPORT double VariableValue(void* variable)
{
    return variable == nullptr ? NAN : static_cast<atx::Variable*>(variable)->value;
}

ATX_EXPORT void ChangeVariableValue(void* variable, double value)
{
    if (variable != nullptr)
    {
        static_cast<atx::Variable*>(variable)->value = value;
    }
}

#endif
